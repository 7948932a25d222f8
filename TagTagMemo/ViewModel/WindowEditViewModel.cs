/*
 * Backs a memo-tag edit dialog. It either loads an existing tag by id or copies the fields of a
 * given tag, holds the edits as bindable properties, and on OK writes them into a fresh Tag that
 * is added or replaced through App.TagManageInstance. The notification date, the sound switch and
 * the sound file name feed each other: their setters recompute two enable flags that gate the
 * sound controls and the test-play command. OK, delete and cancel all close ownerWindow. The
 * attached tag window, if any, learns the outcome either directly from okCommandExecute or later
 * through Closing.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Runtime.CompilerServices;
using TagManagement;
using System.Windows;
using System.IO;
using MakCraft.ViewModels;
using System.Windows.Input;
using static System.Windows.SystemParameters;

namespace TagTagMemo.ViewModel
{
    public class WindowEditViewModel : TagTagMemoViewModel
    {
        /// <summary>
        /// Added to the text box height (TxbTagHeight) to size a tag window, and subtracted when
        /// centering a new tag vertically.
        /// </summary>
        private const double windowTagTitleHeight = 20;
        /// <summary>
        /// Added to the text box width (TxbTagWidth) to get the tag window width.
        /// </summary>
        private const double windowTagRightGrip = 10;

        /// <summary>
        /// Every constructor chains here, so the group list for the group selector is always loaded
        /// before any tag data is applied.
        /// </summary>
        public WindowEditViewModel(IWindowEdit ownerWindow)
        {
            this.ownerWindow = ownerWindow;

            this.GroupDatas = App.AppManageInstance.GetDatas();
        }

        /// <summary>
        /// Treats the given tag as a template for a new tag: IsUpdate is false, so okCommandExecute
        /// issues a new id instead of reusing tag.Id.
        /// </summary>
        public WindowEditViewModel(IWindowEdit ownerWindow, Tag tag) : this(ownerWindow)
        {
            IsUpdate = false;

            dataSet(tag);
        }

        /// <summary>
        /// Edits a stored tag in place; windowTag is kept so the tag window can be told the result,
        /// and is set before dataSet runs.
        /// </summary>
        public WindowEditViewModel(IWindowEdit ownerWindow, string tagId, IWindowTag windowTag) : this(ownerWindow)
        {
            this.windowTag = windowTag;

            IsUpdate = true;

            dataSet(App.TagManageInstance.GetData(tagId));
        }

        /// <summary>
        /// Snapshot fields filled by dataSet; they carry the stored id, placement and original
        /// notify time and group into okCommandExecute, which compares against them or copies them
        /// unchanged.
        /// </summary>
        private string tagId;
        private string monitorName;
        private double positionX;
        private double positionY;
        private double positionWidth;
        private double positionHeight;
        private DateTime originalNotifyTime;
        private int selectedGroupAtFirst;

        #region プロパティ
        /// <summary>
        /// Set only when an update is saved without changing the visible group; Closing passes it
        /// to the tag window.
        /// </summary>
        private bool isUpdatedTag = false;
        private IWindowTag windowTag;
        /// <summary>
        /// The setter only relabels the OK button with its add or update caption; no other property
        /// changes here.
        /// </summary>
        public bool IsUpdate
        {
            get => isUpdate;

            set
            {
                isUpdate = value;

                if (!value)
                {
                    OkButtonContent = "付箋追加";
                }
                else
                {
                    OkButtonContent = "付箋更新";
                }
            }
        }
        private bool isUpdate = false;

        public string OkButtonContent
        {
            get => okButtonContent;
            set
            {
                okButtonContent = value;
                RaisePropertyChanged(() => OkButtonContent);
            }
        }
        private string okButtonContent;

        public List<KeyValuePair<int, string>> GroupDatas
        {
            get => groupDatas;
            set
            {
                groupDatas = value;
                RaisePropertyChanged(() => GroupDatas);
            }
        }
        private List<KeyValuePair<int, string>> groupDatas = new List<KeyValuePair<int, string>>();

        public int SelectedGroupId
        {
            get => selectedGroupId;
            set
            {
                selectedGroupId = value;
                RaisePropertyChanged(() => SelectedGroupId);
            }
        }
        private int selectedGroupId;

        /// <summary>
        /// The setter raises no change event for NotifyDate itself; the view sees NotifyDateString
        /// and IsNotifyDate instead. DateTime.MinValue means "no notification".
        /// </summary>
        public DateTime NotifyDate
        {
            get => notifyDate;
            set
            {
                notifyDate = value;

                // For example, 2024-03-05 14:30:00 gives "2024年03月05日(火) 14:30:00" under a
                // Japanese culture, since ddd follows the current culture.
                NotifyDateString = value.ToString("yyyy年MM月dd日(ddd) HH:mm:ss");

                // Setting the date drives the switch. MinValue turns notification off and any real
                // date turns it on, so picking a time in the dialog enables it.
                if (value == DateTime.MinValue)
                {
                    IsNotifyDate = false;
                }
                else
                {
                    IsNotifyDate = true;
                }
            }
        }
        private DateTime notifyDate;

        public string NotifyDateString
        {
            get => notifyDateString;
            set
            {
                notifyDateString = value;
                RaisePropertyChanged(() => NotifyDateString);
            }
        }
        private string notifyDateString;

        /// <summary>
        /// Switching this off while a date is set clears the date. That re-enters this setter once
        /// through NotifyDate, which then finds MinValue and stops. Switching it on leaves the date
        /// as is, even MinValue, which okCommandExecute rejects.
        /// </summary>
        public bool IsNotifyDate
        {
            get => isNotifyDate;
            set
            {
                isNotifyDate = value;
                RaisePropertyChanged(() => IsNotifyDate);

                if(notifyDate != DateTime.MinValue && !value)
                {
                    NotifyDate = DateTime.MinValue;
                }

                // The sound-file controls need a chosen file and notification on; the test/file
                // controls need the sound switch and notification on. Both flags are recomputed
                // here, in IsNotifySound and in SelectSoundFileName.
                if(selectSoundFileName != "" && isNotifyDate)
                {
                    IsTimerSoundEnable = true;
                }
                else
                {
                    IsTimerSoundEnable = false;
                }


                if (IsNotifySound && isNotifyDate)
                {
                    IsTimerSoundFileEnable = true;
                }
                else
                {
                    IsTimerSoundFileEnable = false;
                }
            }
        }
        private bool isNotifyDate;
        public bool IsNotifyPopup
        {
            get => isNotifyPopup;
            set
            {
                isNotifyPopup = value;
                RaisePropertyChanged(() => IsNotifyPopup);
            }
        }
        private bool isNotifyPopup;

        public bool IsNotifySound
        {
            get => isNotifySound;
            set
            {
                isNotifySound = value;
                RaisePropertyChanged(() => IsNotifySound);

                if (isNotifySound && IsNotifyDate)
                {
                    IsTimerSoundFileEnable = true;
                }
                else
                {
                    IsTimerSoundFileEnable = false;
                }
            }
        }
        private bool isNotifySound;
        /// <summary>
        /// Only setSoundFileCommandExecute and dataSet assign this, so the empty-string default
        /// stands for "no file chosen".
        /// </summary>
        public string SelectSoundFileName
        {
            get => selectSoundFileName;
            private set
            {
                selectSoundFileName = value;
                RaisePropertyChanged(() => SelectSoundFileName);

                if (selectSoundFileName != "" && isNotifyDate)
                {
                    IsTimerSoundEnable = true;
                }
                else
                {
                    IsTimerSoundEnable = false;
                }
            }
        }
        private string selectSoundFileName = "";

        public bool IsTimerSoundEnable
        {
            get => isTimerSoundEnable;
            private set
            {
                isTimerSoundEnable = value;
                RaisePropertyChanged(() => IsTimerSoundEnable);
            }
        }
        private bool isTimerSoundEnable;

        public bool IsTimerSoundFileEnable
        {
            get => isTimerSoundFileEnable;
            private set
            {
                isTimerSoundFileEnable = value;
                RaisePropertyChanged(() => IsTimerSoundFileEnable);
            }
        }
        private bool isTimerSoundFileEnable;

        /// <summary>
        /// Starts as Visibility.Visible, the enum's default, so the placeholder shows until
        /// MemoText becomes non-empty.
        /// </summary>
        public Visibility IsPlaceVisible
        {
            get => isPlaceVisible;
            set
            {
                isPlaceVisible = value;
                RaisePropertyChanged(() => IsPlaceVisible);
            }
        }
        private Visibility isPlaceVisible;

        public Brush PlaceColorBrush
        {
            get => placeColorBrush;
            set
            {
                placeColorBrush = value;
                RaisePropertyChanged(() => PlaceColorBrush);
            }
        }
        private Brush placeColorBrush;

        /// <summary>
        /// Overridden only to raise a change notification after the base class stores the size.
        /// </summary>
        public override double SelectFontSize
        {
            get => base.SelectFontSize;
            set
            {
                base.SelectFontSize = value;
                RaisePropertyChanged(() => SelectFontSize);
            }
        }

        /// <summary>
        /// Each new background recomputes the placeholder brush so the hint text stays readable on
        /// it.
        /// </summary>
        public override Brush BackgroundColorBrush
        {
            get => base.BackgroundColorBrush;
            set
            {
                base.BackgroundColorBrush = value;

                PlaceColorBrush = placeHolderColor();
            }
        }

        /// <summary>
        /// Hides the base property with a plain declaration. The placeholder is toggled only when
        /// the text crosses between empty and non-empty, so edits that keep it non-empty leave
        /// visibility alone.
        /// </summary>
        public string MemoText
        {
            get => base.MemoText;
            set
            {
                if ((base.MemoText.Length == 0) && (value.Length != 0))
                {
                    IsPlaceVisible = Visibility.Collapsed;
                }
                else if ((base.MemoText.Length != 0) && (value.Length == 0))
                {
                    IsPlaceVisible = Visibility.Visible;
                }
                base.MemoText = value;
            }
        }
        #endregion

        #region コマンド
        //--フォント変更-----------------------------------
        private void fontChangeCommandExecute()
        {
            // Bridges the WPF font settings to a WinForms FontDialog: the current state is packed
            // into a System.Drawing.Font and read back only on OK.
            System.Windows.Forms.FontDialog fontDialog = new System.Windows.Forms.FontDialog();
            System.Drawing.FontFamily selectFontFamily = new System.Drawing.FontFamily(SelectFont.ToString());

            var fStyle = System.Drawing.FontStyle.Regular;

            // Strikeout is assigned rather than OR-ed because it is the first flag. For example,
            // underline plus bold yields Underline | Bold.
            if (SelectStrikethrough)
                fStyle = System.Drawing.FontStyle.Strikeout;

            if (SelectUnderLine)
                fStyle = (fStyle | System.Drawing.FontStyle.Underline);

            if (IsSelectBold)
                fStyle = (fStyle | System.Drawing.FontStyle.Bold);

            if (IsSelectItalic)
                fStyle = (fStyle | System.Drawing.FontStyle.Italic);

            fontDialog.Font = new System.Drawing.Font(selectFontFamily, (float)SelectFontSize, fStyle);

            if (fontDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                System.Drawing.Font f = fontDialog.Font;

                SelectStrikethrough = f.Strikeout;
                SelectUnderLine = f.Underline;
                SelectFontSize = f.Size;
                SelectFontName = f.FontFamily.Name;
                IsSelectBold = f.Bold;
                IsSelectItalic = f.Italic;
            }

            // Both the dialog and the drawing font family hold GDI resources, so they are disposed
            // explicitly once the result is read.
            fontDialog.Dispose();
            selectFontFamily.Dispose();
        }

        public ICommand FontChangeCommand
        {
            get
            {
                if (fontChangeCommand == null)
                {
                    fontChangeCommand = new RelayCommand(fontChangeCommandExecute);
                }
                return fontChangeCommand;
            }
        }
        private ICommand fontChangeCommand;

        //--背景色変更-----------------------------------

        private void backGroundColorChangeCommandExecute()
        {
            // Requires the current background brush to be a SolidColorBrush, or the cast yields
            // null and reading Color throws.
            Color cl = (BackgroundColorBrush as SolidColorBrush).Color;

            var select = new WindowSelectColor();

            select.Owner = ownerWindow as Window;

            select.SelectColor = cl;

            if (select.ShowDialog() == true)
            {
                // The chosen color is written back through BackgroundColorString, not the brush.
                BackgroundColorString = select.SelectColorString;
            }


        }

        public ICommand BackGroundColorChangeCommand
        {
            get
            {
                if (backGroundColorChangeCommand == null)
                {
                    backGroundColorChangeCommand = new RelayCommand(backGroundColorChangeCommandExecute);
                }
                return backGroundColorChangeCommand;
            }
        }
        private ICommand backGroundColorChangeCommand;

        //--前景色変更-----------------------------------
        private void foreGroundColorChangeCommandExecute()
        {
            // Unlike the background handler this uses a direct cast, so a non-solid brush throws
            // InvalidCastException here.
            Color cl = ((SolidColorBrush)ForegroundColorBrush).Color;

            var select = new WindowSelectColor();
            select.Owner = ownerWindow as Window;

            select.SelectColor = cl;

            if (select.ShowDialog() == true)
            {
                ForegroundColorString = select.SelectColorString;
            }

        }

        public ICommand ForeGroundColorChangeCommand
        {
            get
            {
                if (foreGroundColorChangeCommand == null)
                {
                    foreGroundColorChangeCommand = new RelayCommand(foreGroundColorChangeCommandExecute);
                }
                return foreGroundColorChangeCommand;
            }
        }
        private ICommand foreGroundColorChangeCommand;

        //--通知時刻変更-----------------------------------
        private void setNotifyTimeCommandExecute()
        {
            var windowDateTimeInput = new WindowDateTimeInput();
            windowDateTimeInput.Owner = ownerWindow as Window;

            // The dialog is preloaded only when a notification is active; otherwise it opens with
            // its own default value.
            if (isNotifyDate)
            {
                windowDateTimeInput.DateTimeValue = notifyDate;
            }

            if (windowDateTimeInput.ShowDialog() == true)
            {
                // Assigning through the property also turns IsNotifyDate on, unless the dialog
                // returns DateTime.MinValue.
                NotifyDate = windowDateTimeInput.DateTimeValue;
            }
        }

        public ICommand SetNotifyTimeCommand
        {
            get
            {
                if (setNotifyTimeCommand == null)
                {
                    setNotifyTimeCommand = new RelayCommand(setNotifyTimeCommandExecute);
                }
                return setNotifyTimeCommand;
            }
        }
        private ICommand setNotifyTimeCommand;

        //--サウンドテスト再生-----------------------------------
        private void testPlayCommandExecute()
        {
            if (SelectSoundFileName == "")
            {
                MessageBox.Show("wavファイルが選択されていません。「...」ボタンをクリックしてファイルを選択してください。", "TagTagMemo - wavファイル未選択", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return;
            }

            // Checked separately from the empty case because a stored path can point to removed
            // media or a missing share.
            if (!File.Exists(SelectSoundFileName))
            {
                MessageBox.Show("指定されたファイルが存在しません。取り外し可能メディアやファイルサーバーを確認してください。", "TagTagMemo - wavファイルが見つかりません", MessageBoxButton.OK, MessageBoxImage.Exclamation);

                return;
            }

            var soundPlayer = new System.Media.SoundPlayer(SelectSoundFileName);

            try
            {
                // SoundPlayer.Play loads and plays asynchronously; a file that is not PCM wave
                // data surfaces as InvalidOperationException.
                soundPlayer.Play();
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show("指定されたファイルの記録形式が PCM .wav ファイルではありません。正しい .wav ファイルを選択してください", "TagTagMemo - 選択されたファイルは .wav ファイルでありません", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
        }
        /// <summary>
        /// Test play is offered only while both notification and sound are switched on.
        /// </summary>
        private bool testPlayCommandCanExecute { get => IsTimerSoundFileEnable; }

        public ICommand TestPlayCommand
        {
            get
            {
                if (testPlayCommand == null)
                {
                    testPlayCommand = new RelayCommand(testPlayCommandExecute, param => testPlayCommandCanExecute);
                }
                return testPlayCommand;
            }
        }
        private ICommand testPlayCommand;

        private void setSoundFileCommandExecute()
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();

            // Starts in the Media folder beside the system folder, e.g. C:\Windows\System32 gives
            // C:\Windows\Media.
            openFileDialog.InitialDirectory = Path.GetDirectoryName(Environment.GetFolderPath(Environment.SpecialFolder.System))
                                            + "\\Media";

            // A previously chosen file overrides that start folder when its directory still
            // exists; its name is preselected only if the file itself still exists.
            if (!String.IsNullOrEmpty(SelectSoundFileName))
            {
                var dirName = Path.GetDirectoryName(SelectSoundFileName);

                if (Directory.Exists(dirName))
                {
                    openFileDialog.InitialDirectory = dirName;

                    if (File.Exists(SelectSoundFileName))
                    {
                        openFileDialog.FileName = Path.GetFileName(SelectSoundFileName);
                    }
                }
            }

            openFileDialog.Filter = "サウンドファイル(*.wav)|*.wav;*.wave";
            openFileDialog.Title = "再生するサウンドファイルを選択してください";

            if (openFileDialog.ShowDialog() == true)
            {
                // Going through the property recomputes IsTimerSoundEnable immediately.
                SelectSoundFileName = openFileDialog.FileName;
            }
        }

        public ICommand SetSoundFileCommand
        {
            get
            {
                if (setSoundFileCommand == null)
                {
                    setSoundFileCommand = new RelayCommand(setSoundFileCommandExecute);
                }
                return setSoundFileCommand;
            }
        }
        private ICommand setSoundFileCommand;

        //--OKボタン-----------------------------------

        private void okCommandExecute()
        {
            if (MemoText == "")
            {
                MessageBox.Show("付箋のメモ内容が空の状態で登録することはできません。", "TagTagMemo - メモ内容が空です", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // A time is rejected when it was changed and falls within the next minute, or when
            // notification is on with no date. An unchanged stored time passes even if past. For
            // example, with Now at 9:59:40, a new time of 10:00:20 is before 10:00:40 and is
            // refused.
            if ((NotifyDate != originalNotifyTime && IsNotifyDate && NotifyDate < DateTime.Now.AddMinutes(1))
                || (IsNotifyDate && NotifyDate == DateTime.MinValue)
                )
            {
                MessageBox.Show("タイマー設定は、１分後以降の時間で設定してください。", "TagTagMemo - タイマー設定時刻エラー", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }

            // 0 means the group is unchanged, 1 means save without switching the displayed group,
            // 2 means save and then switch to the tag's group. Cancel aborts before anything is
            // saved.
            int PasteTagsMode = 0;

            if (selectedGroupAtFirst != SelectedGroupId)
            {
                var result = MessageBox.Show("この付箋のグループは、現在表示しているグループと違っています。表示グループを切り替えますか？(切り替えない場合、編集した付箋は、表示グループが該当するものに切り替えられるまで表示されません。)", "TagTagMemo - 編集した付箋のグループが表示選択されているものと異なります"
                    , MessageBoxButton.YesNoCancel, MessageBoxImage.Question);

                switch (result)
                {
                    case MessageBoxResult.Yes:
                        PasteTagsMode = 2;
                        break;
                    case MessageBoxResult.No:
                        PasteTagsMode = 1;
                        break;
                    case MessageBoxResult.Cancel:
                        return;
                }
            }

            var tag = new Tag();

            if (!IsUpdate)
            {
                // Only new tags get a fresh id; updates keep the id loaded by dataSet so
                // ReplaceData and the timers address the same tag.
                tagId = TagManage.GetId();
            }

            tag.Id = tagId;
            // Stamped with the current time on every save, updates included.
            tag.CreateDate = DateTime.Now;
            tag.Classification = SelectedGroupId;

            tag.MonitorName = this.monitorName;
            tag.PositionX = this.positionX;
            tag.PositionY = this.positionY;
            // A stored tag keeps its saved window size unless the base class's isWindowSizeChanged
            // flag is set. Otherwise the size is derived from the text box, e.g. 200 x 150 gives
            // 210 x 170.
            if (isUpdate && !isWindowSizeChanged)
            {
                tag.PositionWidth = this.positionWidth;
                tag.PositionHeight = this.positionHeight;
            }
            else
            {
                tag.PositionWidth = TxbTagWidth + windowTagRightGrip;
                tag.PositionHeight = TxbTagHeight + windowTagTitleHeight;
            }
            tag.BackColor = BackgroundColorString;

            tag.IsRoundCorner = IsRectRadius;
            tag.Opacity = SelectBackgroundOpacity;
            tag.TopMost = TopMost;
            // The date is saved only while notification is on; MinValue marks "no notification" in
            // the stored tag.
            if (IsNotifyDate)
            {
                tag.NotifyTime = NotifyDate;
            }
            else
            {
                tag.NotifyTime = DateTime.MinValue;
            }

            tag.NotifyPopup = IsNotifyPopup;
            tag.NotifySound = IsNotifySound;
            tag.NotifySoundName = SelectSoundFileName;
            tag.TextFont = SelectFontName;
            tag.TextFontSize = SelectFontSize;

            // Stored as the strings "Normal", "Bold" and "Italic"; dataSet reads anything other
            // than "Normal" back as set.
            if (!IsSelectBold)
            {
                tag.TextFontWeight = "Normal";
            }
            else
            {
                tag.TextFontWeight = "Bold";
            }

            if (!IsSelectItalic)
            {
                tag.TextFontStyle = "Normal";
            }
            else
            {
                tag.TextFontStyle = "Italic";
            }
            tag.IsTextUnderLine = SelectUnderLine;
            tag.IsTextStrikeout = SelectStrikethrough;
            tag.TextColor = ForegroundColorString;
            tag.TextOpacity = SelectForegroundOpacity;
            tag.TextData = MemoText;

            // New tags ignore the copied position and are centered in the work area. For example,
            // a 1920 x 1040 area with a 200 x 150 text box gives X = 860 and Y = (1040 - 150 - 20)
            // / 2 = 435.
            if (!IsUpdate)
            {
                tag.PositionY = (WorkArea.Height - TxbTagHeight - windowTagTitleHeight) / 2;
                tag.PositionX = (WorkArea.Width - TxbTagWidth)/2;

                App.TagManageInstance.AddData(tag);

                // A new window is opened only when the tag belongs to the displayed group;
                // otherwise it appears when its group is shown.
                if (PasteTagsMode == 0)
                {
                    var wTag = new WindowTag(tagId);
                    wTag.Show();

                    wTag.ViewModel.IsShowed = true;
                }
            }
            else
            {
                App.TagManageInstance.ReplaceData(tag);

                // When the group stays the same, the open tag window is told on Closing that it
                // was updated. When the tag leaves the displayed group, its window is told "not
                // updated" and closed now, and windowTag is cleared so Closing does not report a
                // second time.
                if (PasteTagsMode == 0)
                {
                    isUpdatedTag = true;
                }
                else
                {
                    windowTag.ViewModel.ReceiveEdit(false);
                    windowTag.Close();
                    windowTag = null;
                }
            }

            //通知時刻の設定をタイマーに反映（新しい付箋はタイマーが無いので、元の付箋の通知時刻にかかわらず登録する）
            if (IsNotifyDate && (originalNotifyTime == DateTime.MinValue || !IsUpdate))
            {
                TimerManage.SetNotifyTime(tag.Id, tag.NotifyTime);
            }
            else if (!IsNotifyDate && originalNotifyTime != DateTime.MinValue)
            {
                TimerManage.CancelTimer(tag.Id);
            }
            else if (isNotifyDate && originalNotifyTime != DateTime.MinValue && NotifyDate != originalNotifyTime)
            {
                TimerManage.CancelTimer(tag.Id);
                TimerManage.SetNotifyTime(tag.Id, tag.NotifyTime);
            }

            if (PasteTagsMode == 2)
            {
                // A false result means the group switch did not happen; the tag is already saved
                // either way.
                if(!App.PasteTags(tag.Classification) )
                {
                    MessageBox.Show("編集中の付箋があるため、付箋を閉じることができませんでした。表示グループは以前のままです。", "TagTagMemo - 付箋を閉じることができません", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }

            }

            // Runs after every successful save, so the dialog closes only once data and timers are
            // updated.
            ownerWindow.Close();
        }

        public ICommand OkCommand
        {
            get
            {
                if (okCommand == null)
                {
                    okCommand = new RelayCommand(okCommandExecute);
                }
                return okCommand;
            }
        }
        private ICommand okCommand;

        //--キャンセルボタン-----------------------------------
        private void cancelCommandExecute()
        {
            ownerWindow.Close();
        }

        public ICommand CancelCommand
        {
            get
            {
                if (cancelCommand == null)
                {
                    cancelCommand = new RelayCommand(cancelCommandExecute);
                }
                return cancelCommand;
            }
        }
        private ICommand cancelCommand;

        //--削除ボタン-----------------------------------
        private void deleteCommandExecute()
        {
            // The tag window's view model performs the deletion and may refuse; in that case this
            // dialog stays open.
            if (!windowTag.ViewModel.DeleteTag())
            {
                return;
            }

            // Cleared so Closing does not report an edit result to a tag that no longer exists.
            windowTag = null;

            ownerWindow.Close();
        }

        /// <summary>
        /// Deletion is offered only when editing a stored tag, since only that path sets windowTag.
        /// </summary>
        private bool deleteCommandCanExecute { get => IsUpdate; }

        public ICommand DeleteCommand
        {
            get
            {
                if (deleteCommand == null)
                {
                    deleteCommand = new RelayCommand(deleteCommandExecute, param => deleteCommandCanExecute);
                }
                return deleteCommand;
            }
        }
        private ICommand deleteCommand;

        #endregion

        /// <summary>
        /// Reports the edit result to the tag window if it is still attached, then detaches it. OK
        /// and delete clear windowTag when they have already settled with that window, which makes
        /// this a no-op for them.
        /// </summary>
        public void Closing()
        {
            if (windowTag != null)
            {
                windowTag.ViewModel.ReceiveEdit(this.isUpdatedTag);
                windowTag = null;
            }
        }

        /// <summary>
        /// Order matters only loosely: NotifyDate sets the enable flags before the sound settings
        /// are loaded, and the later IsNotifySound and SelectSoundFileName setters recompute those
        /// flags with the real values.
        /// </summary>
        private void dataSet(Tag tag)
        {

            tagId = tag.Id;
            originalNotifyTime = tag.NotifyTime;
            selectedGroupAtFirst = tag.Classification;


            // A missing monitor name is stored as an empty string so the Tag written on OK never
            // carries null here.
            this.monitorName = tag.MonitorName ?? String.Empty;
            this.positionX = tag.PositionX;
            this.positionY = tag.PositionY;
            this.positionWidth = tag.PositionWidth;
            this.positionHeight = tag.PositionHeight;

            SelectedGroupId = tag.Classification;
            BackgroundColorString = tag.BackColor;
            IsRectRadius = tag.IsRoundCorner;
            SelectBackgroundOpacity = tag.Opacity;
            TopMost = tag.TopMost;


            SelectFontName = tag.TextFont;
            SelectStrikethrough = tag.IsTextStrikeout;
            SelectUnderLine = tag.IsTextUnderLine;
            SelectFontSize = tag.TextFontSize;
            // Any value other than exactly "Normal", including null, is read as bold or italic.
            IsSelectBold = tag.TextFontWeight != "Normal";
            IsSelectItalic = tag.TextFontStyle != "Normal";
            ForegroundColorString = tag.TextColor;
            SelectForegroundOpacity = tag.TextOpacity;

            NotifyDate = tag.NotifyTime;
            IsNotifyPopup = tag.NotifyPopup;
            IsNotifySound = tag.NotifySound;
            SelectSoundFileName = tag.NotifySoundName;
            // Assigned last; a non-empty memo collapses the placeholder through the MemoText
            // setter.
            MemoText = tag.TextData;
        }

        /// <summary>
        /// Picks white or black hint text from the background's Rec. 601 luma. For example, (0, 0,
        /// 128) gives 14.6, below 128, so white; (255, 255, 128) gives 240.5, so black. Like the
        /// background handler, it needs a SolidColorBrush.
        /// </summary>
        private Brush placeHolderColor()
        {
            Color cl = (BackgroundColorBrush as SolidColorBrush).Color;

            double value = (0.299 * cl.R) + (0.587 * cl.G) + (0.114 * cl.B);

            Color cStandard = new Color();

            if (value < 128)
            {
                cStandard = Colors.White;
            }
            else
            {
                cStandard = Colors.Black;
            }


            return new SolidColorBrush(cStandard);
        }

        ~WindowEditViewModel()
        {

        }

    }
}
