/*
 * Operation screen window. It creates its view model with itself as the owner for dialogs and
 * registers itself in App.WindowOrder, so the tray menu brings it to the front instead of opening
 * a second one. The Closed handler clears that registration.
 */
using System;
using System.Windows;
using TagTagMemo.ViewModel;

namespace TagTagMemo
{
    /// <summary>WindowOrder.xaml の相互作用ロジック（操作画面）</summary>
    public partial class WindowOrder : Window
    {
        /// <summary>データのビュー</summary>
        internal WindowOrderViewModel ViewModel
        {
            get { return (WindowOrderViewModel)DataContext; }
            set { DataContext = value; }
        }

        public WindowOrder()
        {
            InitializeComponent();
            ViewModel = new WindowOrderViewModel(this);
            // 操作画面は一つだけ開く
            App.WindowOrder = this;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            App.WindowOrder = null;
        }
    }
}
