// スタブ: 外部ライブラリ MakCraft.ViewModels の代替（レジストリから入手できないため）。
// このプロジェクトのファイルが呼び出すメンバーだけを、呼び出し元から書き起こしたもの。
using System;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Windows.Input;

namespace MakCraft.ViewModels
{
    /// <summary>プロパティ変更通知の基底クラス</summary>
    public class NotifyObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>式で指定したプロパティの変更を通知する（例: () => MemoText）</summary>
        protected void RaisePropertyChanged<T>(Expression<Func<T>> propertyExpression)
        {
            var member = (MemberExpression)propertyExpression.Body;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(member.Member.Name));
        }
    }

    /// <summary>ViewModel の基底クラス</summary>
    public class ViewModelBase : NotifyObject
    {
    }

    /// <summary>デリゲートを実行するコマンド</summary>
    public class RelayCommand : ICommand
    {
        private readonly Action execute;
        private readonly Predicate<object> canExecute;

        public RelayCommand(Action execute) : this(execute, null) { }

        public RelayCommand(Action execute, Predicate<object> canExecute)
        {
            this.execute = execute;
            this.canExecute = canExecute;
        }

        /// <summary>有効状態の再評価は WPF の CommandManager に任せる</summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public bool CanExecute(object parameter)
        {
            return canExecute == null || canExecute(parameter);
        }

        public void Execute(object parameter)
        {
            execute();
        }
    }
}
