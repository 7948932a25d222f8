/*
 * View model for the operation screen: editing the group list, showing or cycling groups, and
 * display settings. Values are read once from App.AppManageInstance in the constructor. Mouse-over
 * mode and modified-date display are saved and pushed to open notes as soon as they change, while
 * the interval is saved only by SaveIntervalTimeCommand. Every group edit goes through
 * changeGroups, which reloads the list and the tray submenu even when the edit failed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using AppManagement;
using MakCraft.ViewModels;
using TagTagMemo.ViewModel.DataViews;

namespace TagTagMemo.ViewModel
{
    /// <summary>
    /// 操作画面（グループと表示設定）の ViewModel
    /// </summary>
    internal class WindowOrderViewModel : ViewModelBase
    {
        /// <summary>
        /// Used as Owner of the group-name dialog so that dialog opens modal over this screen.
        /// </summary>
        private readonly Window ownerWindow;

        public WindowOrderViewModel(Window ownerWindow)
        {
            this.ownerWindow = ownerWindow;

            GroupDatas = App.AppManageInstance.GetDatas();
            SelectedGroupId = App.AppManageInstance.GetSelectedGroupId();

            // OnOffValue is set before the handler is attached, so loading the stored value does
            // not save it again or touch the notes.
            ModifyDateDisplay.OnOffValue = App.AppManageInstance.GetModifyDateDisplayMode() == DisplayMode.On ? OnOffStatus.On : OnOffStatus.Off;
            ModifyDateDisplay.PropertyChanged += (s, e) => modifyDateDisplayChanged();

            // The field is set, not the property, so loading does not call SetMouseOverMode or
            // redraw the notes.
            mouseOverMode = App.AppManageInstance.GetMouseOverMode();
            // Kept as text so the box can hold any input until saveIntervalTimeCommandExecute
            // validates it.
            IntervalTimeString = App.AppManageInstance.GetIntervalTime().ToString();
        }

        #region プロパティ

        public List<KeyValuePair<int, string>> GroupDatas
        {
            get => groupDatas;
            set
            {
                groupDatas = value;
                RaisePropertyChanged(() => GroupDatas);
            }
        }
        private List<KeyValuePair<int, string>> groupDatas;

        /// <summary>
        /// This is the group selected in this screen's list, not necessarily the group displayed;
        /// App.AppManageInstance.GetSelectedGroupId gives the displayed one, and
        /// deleteGroupCommandExecute compares the two.
        /// </summary>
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

        /// <summary>更新日時の表示（On/Off）</summary>
        public OnOffSelectDataView ModifyDateDisplay { get; } = new OnOffSelectDataView();

        /// <summary>マウスオーバー時の色の選択肢</summary>
        public List<KeyValuePair<MouseOverMode, string>> MouseOverModes { get; } = new List<KeyValuePair<MouseOverMode, string>>()
        {
            new KeyValuePair<MouseOverMode, string>(MouseOverMode.Opacity, "不透明な背景色"),
            new KeyValuePair<MouseOverMode, string>(MouseOverMode.ComplementaryColor, "補色"),
        };

        public MouseOverMode MouseOverMode
        {
            get => mouseOverMode;
            set
            {
                mouseOverMode = value;
                RaisePropertyChanged(() => MouseOverMode);
                // Every selection is saved at once and the notes' mouse-over brushes are
                // refreshed.
                App.AppManageInstance.SetMouseOverMode(value);
                WindowTagManage.NotifyTagsMouseOverBrush();
            }
        }
        private MouseOverMode mouseOverMode;

        /// <summary>グループ巡回表示の間隔（秒）</summary>
        public string IntervalTimeString
        {
            get => intervalTimeString;
            set
            {
                intervalTimeString = value;
                RaisePropertyChanged(() => IntervalTimeString);
            }
        }
        private string intervalTimeString;

        #endregion

        #region コマンド
        //--グループ表示-----------------------------------
        private void showGroupCommandExecute()
        {
            if (!App.PasteTags(SelectedGroupId))
            {
                MessageBox.Show("編集中の付箋があるため、付箋を閉じることができませんでした。", "TagTagMemo - 付箋を閉じることができません", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        private ICommand showGroupCommand;
        public ICommand ShowGroupCommand =>
            showGroupCommand ?? (showGroupCommand = new RelayCommand(showGroupCommandExecute));

        //--グループ追加-----------------------------------
        private void addGroupCommandExecute()
        {
            string newGroupName = inputGroupName("");
            if (newGroupName != null)
            {
                // Add returns the new id, and assigning it selects the new group. changeGroups
                // reads SelectedGroupId only after change() runs, so the new group stays selected
                // after the reload.
                changeGroups(() => SelectedGroupId = App.AppManageInstance.Add(newGroupName));
            }
        }

        private ICommand addGroupCommand;
        public ICommand AddGroupCommand =>
            addGroupCommand ?? (addGroupCommand = new RelayCommand(addGroupCommandExecute));

        //--グループ名変更-----------------------------------
        private void renameGroupCommandExecute()
        {
            // The id is taken before the dialog opens, so the rename targets the group that was
            // selected when the command ran.
            int groupId = SelectedGroupId;
            string newGroupName = inputGroupName(App.AppManageInstance.GetPair(groupId).Value);
            if (newGroupName != null)
            {
                changeGroups(() => App.AppManageInstance.Update(new KeyValuePair<int, string>(groupId, newGroupName)));
            }
        }

        private ICommand renameGroupCommand;
        public ICommand RenameGroupCommand =>
            renameGroupCommand ?? (renameGroupCommand = new RelayCommand(renameGroupCommandExecute));

        //--グループ削除-----------------------------------
        private void deleteGroupCommandExecute()
        {
            // 表示中のグループは新しい付箋の所属先なので削除しない（これでグループが無くなることもない）
            if (SelectedGroupId == App.AppManageInstance.GetSelectedGroupId())
            {
                MessageBox.Show("表示中のグループは削除できません。", "TagTagMemo - グループを削除できません", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            int groupId = SelectedGroupId;
            // The tag data is passed so RemoveGroupId can refuse a group still used by a note; it
            // throws ApplicationException, which changeGroups reports.
            changeGroups(() => App.AppManageInstance.RemoveGroupId(groupId, App.TagManageInstance));
        }

        private ICommand deleteGroupCommand;
        public ICommand DeleteGroupCommand =>
            deleteGroupCommand ?? (deleteGroupCommand = new RelayCommand(deleteGroupCommandExecute));

        //--表示間隔の保存-----------------------------------
        private void saveIntervalTimeCommandExecute()
        {
            float intervalTime;
            // TryParse uses the current culture. "0", "-1" and "abc" are all rejected; "2.5"
            // becomes 2.5 seconds.
            if (!float.TryParse(IntervalTimeString, out intervalTime) || intervalTime <= 0)
            {
                MessageBox.Show("表示間隔は 0 より大きい秒数を入力してください。", "TagTagMemo - 表示間隔の入力エラー", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
            }
            App.AppManageInstance.SetIntervalTime(intervalTime);
        }

        private ICommand saveIntervalTimeCommand;
        public ICommand SaveIntervalTimeCommand =>
            saveIntervalTimeCommand ?? (saveIntervalTimeCommand = new RelayCommand(saveIntervalTimeCommandExecute));

        //--グループ巡回表示-----------------------------------
        private void aroundGroupsCommandExecute()
        {
            // Uses the saved interval, not unsaved text still in the box.
            App.PasteTagsAroundGroups(App.AppManageInstance.GetIntervalTime());
        }

        private ICommand aroundGroupsCommand;
        public ICommand AroundGroupsCommand =>
            aroundGroupsCommand ?? (aroundGroupsCommand = new RelayCommand(aroundGroupsCommandExecute));

        #endregion

        /// <summary>グループ名入力画面を出す。currentGroupName が "" の時は追加。キャンセル時は null</summary>
        private string inputGroupName(string currentGroupName)
        {
            var window = new WindowChangeGroupName();
            window.Owner = ownerWindow;
            window.CurrentGroupName = currentGroupName;
            // Only a true dialog result returns the entered name; false or null gives null, and
            // the caller then skips the change.
            return window.ShowDialog() == true ? window.NewGroupName : null;
        }

        /// <summary>グループ定義を変更し、一覧とタスクトレイのサブメニューを作り直す</summary>
        private void changeGroups(Action change)
        {
            try
            {
                // Add and Update throw ArgumentException on a duplicate name. Any other exception
                // propagates and skips the refresh below.
                change();
            }
            catch (ArgumentException)
            {
                MessageBox.Show("同じ名前のグループが既にあります。別の名前を指定してください。", "TagTagMemo - グループ名の重複", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            catch (ApplicationException)
            {
                MessageBox.Show("このグループには付箋があるため削除できません。", "TagTagMemo - グループを削除できません", MessageBoxButton.OK, MessageBoxImage.Exclamation);
            }
            // The selection is saved before GroupDatas is replaced and set again afterwards, so
            // replacing the list does not lose it.
            int groupId = SelectedGroupId;
            GroupDatas = App.AppManageInstance.GetDatas();
            SelectedGroupId = groupId;
            // The tray menu lists the groups as well, so it is rebuilt after every attempt.
            App.BaseWindow.SetChangeGroupSubMenuItem();
        }

        /// <summary>更新日時の表示設定を保存して付箋に反映する</summary>
        private void modifyDateDisplayChanged()
        {
            // Undefined maps to neither mode, so nothing is saved or pushed to the notes.
            if (ModifyDateDisplay.OnOffValue == OnOffStatus.Undefined)
            {
                return;
            }
            var mode = ModifyDateDisplay.OnOffValue == OnOffStatus.On ? DisplayMode.On : DisplayMode.Off;
            App.AppManageInstance.SetModifyDateDisplayMode(mode);
            WindowTagManage.SetTagsModifiedDate(mode);
        }
    }
}
