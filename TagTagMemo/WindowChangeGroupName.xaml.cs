/*
 * A dialog that collects a new group name and binds to its own properties, each of whose setters
 * raises PropertyChanged so the XAML stays current. Setting CurrentGroupName chooses the mode: an
 * empty string gives the add-group title with IsGroupNameChange false, and any other value gives
 * the rename title with true. OkCommand sets DialogResult to true, ending the dialog, and is
 * enabled only while the new name is neither null nor empty. When the text box loads, it receives
 * focus.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using MakCraft.ViewModels;

namespace TagTagMemo
{
    /// <summary>WindowChangeGroupName.xaml の相互作用ロジック</summary>
    public partial class WindowChangeGroupName : Window, INotifyPropertyChanged
    {
        string currentGroupName;                                        //変更前グループ名
        string newGroupName;                                            //変更後グループ名                                     
        string titleString;                                             //ウィンドウタイトル
        bool isGroupNameChange;                                         //フォーカス設定のためのフラグ   
        ICommand okCommand;

        public event PropertyChangedEventHandler PropertyChanged;

        public WindowChangeGroupName()
        {
            InitializeComponent();
            // The window is its own binding source, so bindings only see property changes that go
            // through RaisePropertyChanged.
            DataContext = this;
        }

        /// <summary>現在のグループ名処理</summary>
        public string CurrentGroupName
        {
            get { return currentGroupName; }
            set
            {
                // Only an exact empty string selects add mode; null or any other text takes the
                // rename branch.
                currentGroupName = value;
                //通知
                RaisePropertyChanged("CurrentGroupName");
                //ウィンドウタイトルとフラグ設定
                if (value == "") { TitleString = "TagTagMemo - グループ名追加"; IsGroupNameChange = false; }
                else { TitleString = "TagTagMemo - グループ名変更"; IsGroupNameChange = true; }
            }
        }

        /// <summary>新グループ名</summary>
        public string NewGroupName
        {
            get { return newGroupName; }
            set
            {
                newGroupName = value;
                //通知
                RaisePropertyChanged("NewGroupName");
            }
        }

        //ウィンドウタイトル
        public string TitleString
        {
            get { return titleString; }
            set
            {
                titleString = value;
                //通知
                RaisePropertyChanged("TitleString");
            }
        }

        //グループ名称変更のため
        public bool IsGroupNameChange
        {
            get { return isGroupNameChange; }
            set
            {
                isGroupNameChange = value;
                //通知
                RaisePropertyChanged("IsGroupNameChange");
            }
        }

        //コマンド
        void OkCommandExecute()
        {
            DialogResult = true;
        }
        bool OkCommandCanExecute
        {
            // Both checks read the same backing field, so null and "" both disable OK; "A" enables
            // it.
            get { return (newGroupName != "" && NewGroupName != null); }
        }

        /// <summary>コマンド</summary>
        public ICommand OkCommand
        {
            get
            {
                // Created once on first access and then reused, so every binding shares a single
                // command instance.
                if (okCommand == null)
                {
                    okCommand = new RelayCommand(
                        OkCommandExecute,
                        r => OkCommandCanExecute);
                }
                return okCommand;
            }
        }

        //プロパティ通知
        protected void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        //ロード時に新グループ名にフォーカス設定
        void NewGroupName_Loaded(object sender, RoutedEventArgs e)
        {
            // tbxNewGroupName is the text box declared in the XAML.
            tbxNewGroupName.Focus();
        }
    }
}
