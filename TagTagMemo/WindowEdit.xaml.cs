/*
 * The code-behind for the tag edit window, which keeps its state and logic in a
 * WindowEditViewModel stored as DataContext. The tag constructor and the tag-ID constructor both
 * chain to the parameterless one, so InitializeComponent runs before the view model is created
 * with this window as its IWindowEdit. The load and resize handlers push the window's size and
 * rctTag's size into the view model, and closing forwards to ViewModel.Closing. The explicit
 * IWindow members forward to the window's own members, so the view model controls the window only
 * through that interface.
 */
#region using

using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using TagManagement;
using TagTagMemo.ViewModel;

#endregion

namespace TagTagMemo
{
    /// <summary>WindowEdit.xaml の相互作用ロジック</summary>
    public partial class WindowEdit : Window, IWindowEdit
    {
        /// <summary>データのビュー</summary>
        public WindowEditViewModel ViewModel
        {
            // A cast: a null DataContext yields null, and any other type throws
            // InvalidCastException.
            get { return (WindowEditViewModel)DataContext; }
            set { DataContext = value; }
        }

        /// <summary>イニシャライズ</summary>
        public WindowEdit()
        {
            InitializeComponent();
        }

        /// <summary>タグを受け取っての初期化</summary>
        public WindowEdit(Tag tag) : this()
        {
            // Passes this window so the view model can reach it through IWindowEdit.
            ViewModel = new WindowEditViewModel(this, tag);
        }

        /// <summary>タグIDでの登録処理（登録済みタグの編集）</summary>
        /// <param name="tagId">編集するタグのID</param>
        /// <param name="windowTag">編集を呼び出した親ウィンドウ</param>
        public WindowEdit(string tagId, IWindowTag windowTag) : this()
        {
            ViewModel = new WindowEditViewModel(this, tagId, windowTag);
        }

        #region ロード、リサイズ、ドラッグ、クローズイベント

        /// <summary>ウィンドウロード時のイベント</summary>
        void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ActualWidth and ActualHeight hold real values only after layout, which is why they
            // are read here rather than in the constructor.
            ViewModel.WindowWidth = ActualWidth;
            ViewModel.WindowHeight = ActualHeight;
            ViewModel.TxbTagWidth = rctTag.ActualWidth;
            ViewModel.TxbTagHeight = rctTag.ActualHeight;
        }

        /// <summary>ウィンドウリサイズイベント</summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            ViewModel.WindowWidth = sizeInfo.NewSize.Width;
            ViewModel.TxbTagWidth = rctTag.ActualWidth;
            // Keeps the notes text 10 units narrower than the window; for example, a window 300
            // wide gives a MaxWidth of 290.
            tbkTimersNotes.MaxWidth = sizeInfo.NewSize.Width - 10;
            ViewModel.WindowHeight = sizeInfo.NewSize.Height;
            ViewModel.TxbTagHeight = rctTag.ActualHeight;

            // Assigns IsRectRadius its current value of true again after the new sizes are stored,
            // so its setter runs with the updated sizes.
            if (ViewModel.IsRectRadius)                                 //タグ形状が楕円
                ViewModel.IsRectRadius = true;
        }

        /// <summary>ドラッグイベント</summary>
        void InputWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove lets the user move the window by dragging from the element this handler is
            // attached to.
            DragMove();
        }

        /// <summary>ウィンドウクローズ時に呼ばれるイベント処理</summary>
        void EditWindow_Closing(object sender, CancelEventArgs e)
        {
            // Only notifies the view model; e.Cancel is left unchanged, so the close continues.
            ViewModel.Closing();
        }

        #endregion

        //機能分割した時に備えて宣言のみ変更を受けるデータをまとめて公開
        /// <summary>入力中のタグの背景色</summary>
        Brush IWindow.Background
        {
            // Brush setter writes straight to the window's Background, so a view model change
            // shows at once.
            get { return Background;}
            set { Background = value; }
        }
        /// <summary>ウィンドウが登録されているか</summary>
        bool IWindow.IsLoaded => IsLoaded;
        /// <summary>ウィンドウ位置左端</summary>
        double IWindow.Left { get => Left; set => Left = value; }
        /// <summary>ウィンドウ位置頭</summary>
        double IWindow.Top { get => Top; set => Top = value; }
        /// <summary>ウィンドウを閉じる</summary>
        void IWindow.Close() => Close();    
        /// <summary>ウィンドウを隠す</summary>
        void IWindow.Hide() => Hide();
        /// <summary>ウィンドウを表示する</summary>
        void IWindow.Show() => Show();
        /// <summary>ウィンドウをアクティブにする</summary>
        bool IWindow.Activate() => Activate();
    }
}
