/*
 * Shows one memo tag as an owned window whose data context is a WindowTagViewModel. The view model
 * is built from a stored tag, either passed in or looked up by id through App.TagManageInstance.
 * Mouse handlers drag the window, show the title background while the pointer hovers, and save the
 * position when the button is released. Size changes are pushed into the view model, and closing
 * saves the size and then removes the tag's record. Flash blinks the tag rectangle, fading between
 * the selected opacity and its inverse while shifting the fill toward the color that
 * GetComplementaryColor computes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using TagTagMemo.ViewModel;

namespace TagTagMemo
{
    /// <summary>
    /// タグのウインドウ
    /// </summary>
    public partial class WindowTag : Window , IWindowTag
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public WindowTag()
        {
            // インスタンス初期化
            this.InitializeComponent();

            // Making the application's base window the owner ties this window's lifetime and
            // stacking to it. App.BaseWindow must already exist when any constructor runs, and
            // MultiMonitorUtil also reads through it.
            this.Owner = App.BaseWindow;
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tag">タグ</param>
        public WindowTag(TagManagement.Tag tag)
            :this()
        {
            // The view model is created first because the position set below is read back from it
            // rather than from the tag.
            ViewModel = new WindowTagViewModel(this, tag);
            // Turning off content sizing lets the stored height and width decide the window size.
            SizeToContent = SizeToContent.Manual;

            Height = tag.PositionHeight;
            Width = tag.PositionWidth;
            // The stored position is relative to its monitor; the view model has already turned
            // it into the screen position.
            this.Top = ViewModel.WindowTop;
            this.Left = ViewModel.WindowLeft;
        }
        
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="tagId">タグId</param>
        public WindowTag(string tagId)
            :this(App.TagManageInstance.GetData(tagId))
        {
        }

        /// <summary>
        /// ビューモデル
        /// </summary>
        public WindowTagViewModel ViewModel
        {
            // The cast requires DataContext to be a WindowTagViewModel; before the view model is
            // assigned, the getter returns null.
            get { return (WindowTagViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>
        /// 複数モニタユーティリティ
        /// </summary>
        public TagTagMemo.Utils.IMultiMonitorUtil MultiMonitorUtil
        {
            // Delegates to the base window, so it needs App.BaseWindow to be set.
            get { return App.BaseWindow.MultiMonitorUtil; }
        }

        /// <summary>
        /// ウインドウの左ボタン押下
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">イベント引数</param>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ウインドウを動るように設定
            DragMove();

        }

        /// <summary>
        /// タグタイトルの背景を非表示
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">イベント</param>
        private void StackPanel_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // A zero opacity hides the title background without removing it from layout.
            this.rtgTitleBack.Opacity = 0;
        }

        /// <summary>
        /// タグタイトルの背景を表示
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">イベント</param>
        private void StackPanel_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Checking first skips reassigning the opacity on every mouse move once the background
            // is already shown.
            if(this.rtgTitleBack.Opacity != 1)
            {
                this.rtgTitleBack.Opacity = 1;
            }
        }

        /// <summary>
        /// ウインドウサイズ変更通知
        /// </summary>
        /// <param name="sizeInfo">変更したサイズ情報</param>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            // Width and height are copied into the view model after each render size change, and
            // the text box height follows the full window height.
            ViewModel.WindowWidth = sizeInfo.NewSize.Width;
            ViewModel.WindowHeight = sizeInfo.NewSize.Height;
            ViewModel.TxbTagHeight = sizeInfo.NewSize.Height;

            // Assigning true again when it is already true makes the property setter run once more
            // for the new size.
            if (ViewModel.IsRectRadius)
            {
                ViewModel.IsRectRadius = true;
            }
        }

        /// <summary>
        /// ウインドウが閉じる時
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">イベント</param>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // ウインドウの位置、サイズを記録
            ViewModel.RecordingSize();

            // タグ管理からIDを削除
            ViewModel.RemoveRecord();
        }

        /// <summary>
        /// ウインドウの左ボタン押下解除
        /// </summary>
        /// <param name="sender">センダー</param>
        /// <param name="e">イベント引数</param>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Saving on button release stores where a drag ended after DragMove in the button-down
            // handler.
            this.ViewModel.RecordingPosition();
        }

        /// <summary>
        /// 点滅
        /// </summary>
        public void Flash()
        {
            // Dispatcher.Invoke runs the animation synchronously on the window's thread, so Flash
            // can be called from another thread.
            this.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        if (ViewModel.WindowEditInstance != null)
                        {
                            // タグ情報の時間ラベル非表示
                            ViewModel.WindowEditInstance.ViewModel.IsNotifyDate = false;
                        }

                        // アニメーション作成 （異なる透過変化）
                        DoubleAnimation animationOpacity = new DoubleAnimation(
                            this.ViewModel.SelectBackgroundOpacity,
                            1 - this.ViewModel.SelectBackgroundOpacity,
                            TimeSpan.FromSeconds(0.5),
                            FillBehavior.Stop);
                        // With AutoReverse each repeat goes there and back, so two repeats give
                        // four half-second steps, two seconds in all. For opacity 0.8 the
                        // rectangle fades from 0.8 to 0.2 and back twice, and FillBehavior.Stop
                        // then restores the base opacity.
                        animationOpacity.RepeatBehavior = new RepeatBehavior(2);
                        animationOpacity.AutoReverse = true;

                        // アニメーション開始 （異なる透過変化）
                        this.rtgTag.BeginAnimation(Rectangle.OpacityProperty, animationOpacity);

                        // 背景色を取得
                        var prevColor = (Color)ColorConverter.ConvertFromString(this.ViewModel.BackgroundColorString);

                        // アニメーション作成 （色変更）
                        var colorAnimation = new ColorAnimation(
                            GetComplementaryColor(prevColor),
                            TimeSpan.FromSeconds(.5),
                            FillBehavior.Stop);
                        // The color animation uses the same timing, running from the current fill
                        // to its complement and back twice before the original color returns.
                        colorAnimation.RepeatBehavior = new RepeatBehavior(2);
                        colorAnimation.AutoReverse = true;

                        // アニメーション開始 （色変更）
                        this.rtgTag.Fill.BeginAnimation(SolidColorBrush.ColorProperty, colorAnimation);

                        // The view model's timer flag is cleared once the blink has started.
                        ViewModel.IsTimerSet = false;
                    }
                ));
        }

        /// <summary>
        /// 補色取得
        /// </summary>
        /// <param name="color">色</param>
        /// <returns>補色</returns>
        public System.Windows.Media.Color GetComplementaryColor(System.Windows.Media.Color color)
        {
            // The spread between the largest and smallest channel decides which formula is used.
            var lstColor = new List<byte>() { color.R, color.G, color.B };

            byte max = lstColor.Max();
            byte min = lstColor.Min();

            Color result;
            // A spread above 20 means the color is not near gray, so each channel is mirrored
            // inside the min-max range. For example, (200,100,50) has sum 250 and becomes
            // (50,150,200); the results stay between min and max, so the byte casts cannot wrap.
            if (Math.Abs(max - min) > 20)
            {
                int sum = max + min;

                result = System.Windows.Media.Color.FromRgb(
                    (byte)(sum - color.R),
                    (byte)(sum - color.G),
                    (byte)(sum - color.B));
            }
            else
            {
                // 範囲内だと、近い方との差を生み出す色が補色になる
                if (max < 102 || max > 152 || min < 102 || min > 152)
                {
                    // Near-gray colors outside the 102-152 band are inverted, so (30,35,40)
                    // becomes (225,220,215).
                    result = Color.FromRgb(
                        (byte)(255 - color.R),
                        (byte)(255 - color.G),
                        (byte)(255 - color.B));
                }
                else
                {
                    // Mid grays with both max and min inside 102-152, such as (128,130,125), would
                    // invert to another mid gray, so white is used instead.
                    result = Colors.White;
                }
            }

            return result;
        }

        /// <summary>
        /// 補色取得
        /// </summary>
        /// <param name="colorText">色名</param>
        /// <returns>補色</returns>
        public System.Windows.Media.Color GetComplementaryColor(string colorText)
        {
            // ColorConverter accepts color names and hex forms such as #FF8000; text it cannot
            // parse throws instead of returning a color.
            return GetComplementaryColor((Color)ColorConverter.ConvertFromString(colorText));
        }

        /// <summary>
        /// アプリケーション管理インスタンス
        /// </summary>
        public AppManagement.IAppManage AppManage
        {
            // Exposes the application-wide instance held by App.
            get { return App.AppManageInstance; }
        }
    }
}
