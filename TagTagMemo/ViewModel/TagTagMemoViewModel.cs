/*
 * View model for a WPF memo window, with change notifications raised through
 * ViewModelBase.RaisePropertyChanged. It holds the window's position, size and state, the tag's
 * size and look, and the formatting applied to selected text. Many setters cascade: a string or
 * flag is converted and pushed into a bound property, such as a color string into a brush, a font
 * name into a FontFamily, a point size into a display size, and flags into a weight, a style or a
 * decoration collection. The font setters also rebuild a "name, size" summary string. Position and
 * size setters record whether the window was moved or resized after it appeared, and expose this
 * through protected flags.
 */
using System;
using MakCraft.ViewModels;
using System.Windows.Threading;
using System.Windows;
using System.Windows.Media;
using TagManagement;

namespace TagTagMemo.ViewModel
{
    public class TagTagMemoViewModel : ViewModelBase
    {
        /// <summary>
        /// Dereferenced by the WindowTop and WindowLeft setters whenever the value actually
        /// changes, so it has to be assigned before the first differing value arrives.
        /// </summary>
        protected IWindow ownerWindow;

        /// <summary>
        /// Set to true by WindowTop/WindowLeft only while the window is loaded; this class never
        /// sets it back to false.
        /// </summary>
        protected bool isWindowPositionChanged;
        /// <summary>
        /// Set to true by WindowHeight/WindowWidth only after IsShowed is true; this class never
        /// clears it.
        /// </summary>
        protected bool isWindowSizeChanged;

        /// <summary>
        /// Backing field for IsShowed; it starts false, so size changes made before the first show
        /// are not recorded as user resizes.
        /// </summary>
        bool isShowed;
        /// <summary>
        /// Captures the dispatcher of the constructing thread, so the view model must be created on
        /// the UI thread for EventDispatcher to point at it.
        /// </summary>
        public TagTagMemoViewModel()
        {
            // 使用値として設定しているプロパティではメインスレッドのDispatcherによって初期化されるため問題なし
            EventDispatcher = Dispatcher.CurrentDispatcher;
        }

        public Dispatcher EventDispatcher { get; set; }

        #region メインのWindow関係のプロパティ

        double windowTop;
        public double WindowTop
        {
            get
            {
                return windowTop;
            }
            set
            {
                if (windowTop != value)
                {
                    windowTop = value;
                    RaisePropertyChanged(() => WindowTop);
                    // The new value is already stored and announced; only the decision to mark it
                    // as a user move depends on the window being loaded.
                    if (ownerWindow.IsLoaded) //ウィンドウが開いていない状態でも通知が大量発生するため
                    {
                        // ウィンドウが表示されているときで位置が変更されたとき
                        isWindowPositionChanged = true;
                    }
                }
            }
        }
        double windowLeft;
        public double WindowLeft
        {
            get
            {
                return windowLeft;
            }
            set
            {
                if (windowLeft != value)
                {
                    windowLeft = value;
                    RaisePropertyChanged(() => WindowLeft);
                    if (ownerWindow.IsLoaded) //ウィンドウが開いていない状態でも通知が大量発生するため
                    {
                        // ウィンドウが表示されているときで位置が変更されたとき
                        isWindowPositionChanged = true;
                    }
                }
            }
        }
        /// <summary>
        /// ウィンドウが既に表示されたかどうか
        /// 初めてのShowのためにIsLoadedでは判定できない
        /// </summary>
        public bool IsShowed
        {
            get
            {
                return isShowed;
            }
            set
            {
                isShowed = value;
            }
        }

        double windowHeight;
        public double WindowHeight
        {
            get
            {
                return windowHeight;
            }
            set
            {
                // The comparison runs before the assignment, so it checks the old value against
                // the new one; setting the same width or height again leaves the flag untouched.
                // Unlike position, size raises no change notification.
                if (windowHeight != value && IsShowed)
                {
                    // ウィンドウが表示されたいるときで幅・高さが変更されたとき
                    isWindowSizeChanged = true;
                }
                windowHeight = value;
            }
        }

        double windowWidth;
        public double WindowWidth
        {
            get
            {
                return windowWidth;
            }
            set
            {
                if (windowWidth != value && IsShowed)
                {
                    // ウィンドウが表示されたいるときで幅・高さが変更されたとき
                    isWindowSizeChanged = true;
                }
                windowWidth = value;
            }
        }

        /// <summary>
        /// Notifies on every set, even when the state is unchanged.
        /// </summary>
        System.Windows.WindowState windowState;
        public System.Windows.WindowState WindowState
        {
            get
            {
                return windowState;
            }
            set
            {
                windowState = value;
                RaisePropertyChanged(() => WindowState);
            }
        }

        #endregion

        #region 付箋のサイズ

        double txbTagWidth;
        /// <summary>
        /// Plain storage without notification; TxbTagHeight is read when IsRectRadius is set, to
        /// pick the corner radius.
        /// </summary>
        public double TxbTagWidth
        {
            get
            {
                return txbTagWidth;
            }
            set
            {
                txbTagWidth = value;
            }
        }

        double txbTagHeight;
        public double TxbTagHeight
        {
            get
            {
                return txbTagHeight;
            }
            set
            {
                txbTagHeight = value;
            }
        }

        #endregion

        #region 付箋の見た目の設定

        Brush backgroundColorBrush;
        public virtual Brush BackgroundColorBrush
        {
            get { return backgroundColorBrush; }
            set
            {
                backgroundColorBrush = value;
                RaisePropertyChanged(() => BackgroundColorBrush);
            }
        }

        /// <summary>
        /// Any string that ColorConverter rejects is replaced by "Yellow", so the brush is always
        /// built from a parseable name. For example, "#FF00FF" is kept as given, while "abc"
        /// becomes "Yellow". The brush is rebuilt and announced on every set.
        /// </summary>
        string backgroundColorString;
        public string BackgroundColorString
        {
            get
            {
                return backgroundColorString;
            }
            set
            {
                ColorConverter converter = new ColorConverter();
                if (converter.IsValid(value))
                {
                    backgroundColorString = value;
                }
                else
                {
                    backgroundColorString = "Yellow";
                }
                BackgroundColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(backgroundColorString));
            }
        }

        /// <summary>
        /// Only notifies when the value differs, so reassigning the same radius raises nothing.
        /// </summary>
        double rectangleRadius;
        /// <summary>
        /// 丸みを帯びた四角を作成できるボタンを使いたいときはCornerRadiusで代用できない
        /// </summary>
        public double RectangleRadius
        {
            get
            {
                return rectangleRadius;
            }
            set
            {
                if (rectangleRadius != value)
                {
                    rectangleRadius = value;
                    RaisePropertyChanged(() => RectangleRadius);
                }
            }
        }

        bool isRectRadius;
        public bool IsRectRadius // 丸みを帯びた四角形
        {
            get
            {
                return isRectRadius;
            }
            set
            {
                // The notification and the virtual RectRadiusChanged hook fire only on a real
                // change, and they run before RectangleRadius is recalculated, so an override
                // still sees the old radius.
                if (isRectRadius != value)
                {
                    isRectRadius = value;
                    RaisePropertyChanged(() => IsRectRadius);
                    RectRadiusChanged();
                }
                // The radius is recalculated on every set, even when the flag is unchanged.
                // Setting true again after TxbTagHeight changes therefore refreshes it. Heights
                // 40, 60, 80 and 100 give radii 6, 10, 15 and 20; false always gives 0.
                if (value)
                {
                    // 付箋の大きさに依存した丸み
                    if (TxbTagHeight < 50)
                    {
                        RectangleRadius = 6;
                    }
                    else if (TxbTagHeight < 70)
                    {
                        RectangleRadius = 10;
                    }
                    else if (TxbTagHeight < 90)
                    {
                        RectangleRadius = 15;
                    }
                    else
                    {
                        RectangleRadius = 20;
                    }
                }
                else RectangleRadius = 0;
            }
        }

        #endregion

        #region 選択されたテキストに対する設定

        string selectFontName;//テキストボックスで選択されたテキストと設定されてるテキストとがごっちゃになるから補助プロパティ
        /// <summary>
        /// Names that FontFamilyHelper.IsFontName rejects are ignored, so the previous name and
        /// SelectFont stay in place. Accepted names flow on into SelectFont, which also refreshes
        /// SelectedFontString.
        /// </summary>
        public string SelectFontName
        {
            get
            {
                // これは単なる補助プロパティ
                return selectFontName;
            }
            set
            {
                FontFamilyHelper converter = new FontFamilyHelper();
                if (!converter.IsFontName(value))
                {
                    return;
                }
                selectFontName = value;
                SelectFont = converter.GetFontFamily(value);
            }
        }

        FontFamily selectFont;
        public FontFamily SelectFont
        {
            get
            {
                return selectFont;
            }
            set
            {
                selectFont = value;
                RaisePropertyChanged(() => SelectFont);
                // Uses the already rounded point size, so changing the font keeps the size part of
                // the summary string as a point value.
                SelectedFontString = FontFamilyHelper.GetFontName(value) + ", " + selectFontSize.ToString();
            }
        }

        double selectFontSize;
        /// <summary>
        /// Rounds half away from zero before storing. For example, 10.5 becomes 11 and 11.4 becomes
        /// 11. It then forwards the rounded point value to DisplayFontSize.
        /// </summary>
        public virtual double SelectFontSize
        {
            get { return selectFontSize; }
            set
            {
                // 四捨五入した数値にしておかないと
                // 内部でdoubleを型変換し、比較が実行されるため比較がうまくいかない
                // 四捨五入で値を丸めておくことにより
                // 内部で他の型に変換された際の微妙な誤差が発生しない。
                selectFontSize = Math.Round(value, MidpointRounding.AwayFromZero);
                DisplayFontSize = selectFontSize;
            }
        }


        double displayFontSize;
        /// <summary>
        /// The setter takes points and stores device-independent pixels (96 per inch against 72
        /// points per inch), so the getter does not return the value written. For example, 12 is
        /// stored as 16, and 11 as about 14.67. The summary string uses the point value passed in.
        /// </summary>
        public double DisplayFontSize
        {
            get { return displayFontSize; }
            set
            {
                displayFontSize = value * 96 / 72;
                RaisePropertyChanged(() => DisplayFontSize);
                SelectedFontString = FontFamilyHelper.GetFontName(selectFont) + ", " + value.ToString();
            }
        }

        string selectedFontString;
        public string SelectedFontString
        {
            get { return selectedFontString; }
            set
            {
                selectedFontString = value;
                RaisePropertyChanged(() => SelectedFontString);
            }
        }

        bool selectStrikethrough;
        public bool SelectStrikethrough // 取り消し線
        {
            get { return selectStrikethrough; }
            // Each toggle builds a fresh collection from both flags, always strikethrough first
            // and then underline. SelectTextDecorations therefore receives a new instance on every
            // change, and turning one decoration off keeps the other.
            set
            {
                selectStrikethrough = value;
                TextDecorationCollection tdc = new TextDecorationCollection();
                if (value)
                {
                    //　FontSizeを操作したときにTextDecorationを再展開する。
                    //UnderLineを選択してた場合も取り消し線より後に展開されるTextXXは反映されてる。

                    tdc.Add(TextDecorations.Strikethrough);
                }
                if (SelectUnderLine)
                {
                    tdc.Add(TextDecorations.Underline);
                }
                SelectTextDecorations = tdc;
            }
        }

        bool selectUnderLine;
        public bool SelectUnderLine // 下線
        {
            get { return selectUnderLine; }
            // Mirrors SelectStrikethrough: it reads the other flag so both decorations stay
            // consistent regardless of which toggle changed.
            set
            {
                selectUnderLine = value;
                TextDecorationCollection tdc = new TextDecorationCollection();
                if (SelectStrikethrough)
                {
                    tdc.Add(TextDecorations.Strikethrough);
                }
                if (value)
                {
                    //　FontSizeを操作したたきにTextDecorationを再展開する。
                    //Strieketrhoughを選択してた場合も取り消し線より後に展開されるTextXXは反映されてる。

                    tdc.Add(TextDecorations.Underline);
                }
                SelectTextDecorations = tdc;
            }
        }

        /// <summary>
        /// Replaced as a whole by the two toggles rather than edited in place; each replacement
        /// raises a notification.
        /// </summary>
        TextDecorationCollection selectTextDecorations;
        public TextDecorationCollection SelectTextDecorations
        {
            get { return selectTextDecorations; }
            set
            {
                selectTextDecorations = value;
                RaisePropertyChanged(() => SelectTextDecorations);
            }
        }

        bool isSelectBold;
        /// <summary>
        /// The flag itself raises no notification; only the derived SelectFontWeight does.
        /// </summary>
        public bool IsSelectBold
        {
            get { return isSelectBold; }
            set
            {
                isSelectBold = value;
                if (value)
                {
                    SelectFontWeight = FontWeights.Bold;
                }
                else
                {
                    SelectFontWeight = FontWeights.Normal;
                    // ※XAMLのIsChecked属性、これはDataContextに設定されているViewModelのIsSelectBoldプロパティと
                    // バインドされているのでIsSelectBoldプロパティに設定したFalseが通知される。
                }
            }
        }

        FontWeight selectFontWeight = FontWeights.Normal;
        public FontWeight SelectFontWeight
        {
            get { return selectFontWeight; }
            set
            {
                selectFontWeight = value;
                RaisePropertyChanged(() => SelectFontWeight);
            }
        }

        bool isSelectItalic;
        /// <summary>
        /// Maps the flag onto SelectFontStyle. The Italic request is then resolved against the
        /// typefaces SelectFont actually offers, so the resulting style may be Oblique or Normal.
        /// </summary>
        public bool IsSelectItalic
        {
            get
            {
                return isSelectItalic;
            }
            set
            {
                isSelectItalic = value;
                if (isSelectItalic)
                {
                    SelectFontStyle = FontStyles.Italic;
                }
                else
                {
                    SelectFontStyle = FontStyles.Normal;
                }
            }
        }

        FontStyle selectFontStyle = FontStyles.Normal;
        /// <summary>
        /// Any style other than Normal is resolved from SelectFont.FamilyTypefaces rather than
        /// stored as given, so SelectFont must be set first. The first Italic typeface wins and
        /// ends the loop. An Oblique face is remembered, but the search continues in case an Italic
        /// one follows. For example, faces Normal, Oblique give Oblique; Normal, Oblique, Italic
        /// give Italic; Normal alone gives Normal.
        /// </summary>
        public FontStyle SelectFontStyle
        {
            get { return selectFontStyle; }
            set
            {
                if (value == FontStyles.Normal)
                {
                    // 対象テキストが通常スタイルのとき
                    // ほかのスタイルは出力できないので無条件で
                    // 対象のスタイルになるのは当然
                    selectFontStyle = value;
                }
                else
                {
                    //　Italicにしようとした場合に使われるFontが除外されているかどうか
                    bool? isOblique = null;
                    foreach (var item in SelectFont.FamilyTypefaces)
                    {
                        if (item.Style == FontStyles.Italic)
                        {
                            // 除外されていない場合はItalicスタイルにする
                            selectFontStyle = FontStyles.Italic;
                            isOblique = false;
                            break;
                        }
                        else if (item.Style == FontStyles.Oblique)
                        {
                            // 斜体フォントかどうか
                            isOblique = true;
                        }
                    }
                    if (isOblique == true)
                    {
                        // 除外されてる場合は斜体フォントが選択中のFontに含まれてるかどうかをチェック
                        selectFontStyle = FontStyles.Oblique;
                    }
                    else if (isOblique == false)
                    {
                        // Italicスタイルを持つフォントのときはItalic
                        selectFontStyle = FontStyles.Italic;
                    }
                    else
                    {
                        // 除外されていて使えるOblineもない場合は通常スタイルにしておく
                        selectFontStyle = FontStyles.Normal;
                    }
                }
                RaisePropertyChanged(() => SelectFontStyle);
            }
        }

        string foregroundColorString;
        /// <summary>
        /// No IsValid check is made here, unlike BackgroundColorString, so the string goes straight
        /// to ColorConverter.ConvertFromString and the result is cast to Color.
        /// </summary>
        public string ForegroundColorString
        {
            get
            {
                return foregroundColorString;
            }
            set
            {
                foregroundColorString = value;
                ForegroundColorBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(foregroundColorString));
            }
        }

        Brush foregroundColorBrush;
        public Brush ForegroundColorBrush
        {
            get { return foregroundColorBrush; }
            set
            {
                foregroundColorBrush = value;
                RaisePropertyChanged(() => ForegroundColorBrush);
            }
        }

        double selectForegroundOpacity;
        /// <summary>
        /// Stored and announced as given, without clamping.
        /// </summary>
        public double SelectForegroundOpacity
        {
            get
            {
                return selectForegroundOpacity;
            }
            set
            {
                selectForegroundOpacity = value;
                RaisePropertyChanged(() => SelectForegroundOpacity);
            }
        }

        double selectBackgroundOpacity;
        public double SelectBackgroundOpacity
        {
            get
            {
                return selectBackgroundOpacity;
            }
            set
            {
                selectBackgroundOpacity = value;
                RaisePropertyChanged(() => SelectBackgroundOpacity);
            }
        }

        #endregion

        bool topMost;
        public bool TopMost
        {
            get
            {
                return topMost;
            }
            set
            {
                topMost = value;
                RaisePropertyChanged(() => TopMost);
            }
        }

        /// <summary>
        /// Starts as an empty string rather than null, so bindings read text before anything is
        /// assigned.
        /// </summary>
        string memoText = "";
        public string MemoText
        {
            get
            {
                return memoText;
            }
            set
            {
                memoText = value;
                RaisePropertyChanged(() => MemoText);
            }
        }

        /// <summary>
        /// Empty extension point called from IsRectRadius only when the flag changes, before the
        /// radius is updated.
        /// </summary>
        protected virtual void RectRadiusChanged()
        {

        }
    }
}
