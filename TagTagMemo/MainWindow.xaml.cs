/*
 * Hidden host window that owns the task-tray icon and its right-click menu, through which the user
 * reaches every app-wide command. The constructor builds the icon once. The group submenu is
 * rebuilt from App.AppManageInstance by SetChangeGroupSubMenuItem: at start-up, after a restore
 * and after group edits on the operation screen. Menu handlers hand their work to App and
 * WindowTagManage. Restore swaps in both data instances and re-pastes the notes while
 * App.CanCreate and App.CanEditTag are held false.
 */
using System;
using System.IO;
using System.Windows;
using TagManagement;
using TagTagMemo.Utils;

namespace TagTagMemo
{
    /// <summary>
    /// 付箋の親となる隠しウィンドウ。タスクトレイのアイコンとメニューを持つ
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>タスクトレイのアイコン</summary>
        private System.Windows.Forms.NotifyIcon notifyIcon;

        /// <summary>表示グループ切り替えのサブメニュー</summary>
        private System.Windows.Forms.ToolStripMenuItem changeGroupMenuItem;

        /// <summary>複数モニタユーティリティ</summary>
        public IMultiMonitorUtil MultiMonitorUtil { get; } = new MultiMonitorUtil();

        public MainWindow()
        {
            InitializeComponent();
            // Runs after InitializeComponent and calls SetChangeGroupSubMenuItem, which reads
            // App.AppManageInstance, so that instance must exist before this window is
            // constructed.
            createTasktrayIcon();
        }

        #region タスクトレイ

        /// <summary>タスクトレイのアイコンとメニューを作る</summary>
        private void createTasktrayIcon()
        {
            // The menu uses WinForms types because NotifyIcon is a WinForms component, and WPF has
            // no built-in tray icon.
            var menu = new System.Windows.Forms.ContextMenuStrip();
            menu.Items.Add("新しい付箋", null, (s, e) => CreateNewTag());
            // Kept in a field so SetChangeGroupSubMenuItem can replace its drop-down items later
            // without rebuilding the whole menu.
            changeGroupMenuItem = new System.Windows.Forms.ToolStripMenuItem("表示グループ");
            menu.Items.Add(changeGroupMenuItem);
            menu.Items.Add("操作画面", null, (s, e) => showWindowOrder());
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add("付箋をすべて前面に表示", null, (s, e) => WindowTagManage.TagsActivate());
            menu.Items.Add("最前面表示を一時的に解除", null, (s, e) => WindowTagManage.TagsProvisionalReleaseTopMost());
            menu.Items.Add("最前面表示を元に戻す", null, (s, e) => WindowTagManage.TagsResetTopMost());
            menu.Items.Add("付箋の透過を元に戻す", null, (s, e) => WindowTagManage.TagsResetOpacity());
            menu.Items.Add("付箋を画面内に移動", null, (s, e) => WindowTagManage.TagsSetDisplayablePosition());
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add("データのバックアップ", null, (s, e) => backupData());
            menu.Items.Add("データのリストア", null, (s, e) => restoreData());
            menu.Items.Add(new System.Windows.Forms.ToolStripSeparator());
            menu.Items.Add("終了", null, (s, e) => DoExit());

            notifyIcon = new System.Windows.Forms.NotifyIcon();
            notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            notifyIcon.Text = "TagTagMemo";
            notifyIcon.ContextMenuStrip = menu;
            notifyIcon.Visible = true;

            // Fills the group submenu for the first time; until this call the submenu is empty.
            SetChangeGroupSubMenuItem();
        }

        /// <summary>表示グループ切り替えのサブメニューを作り直す</summary>
        public void SetChangeGroupSubMenuItem()
        {
            // Cleared first so that a rebuild replaces the old entries instead of appending a
            // second copy of every group.
            changeGroupMenuItem.DropDownItems.Clear();
            int selectedGroupId = App.AppManageInstance.GetSelectedGroupId();
            foreach (var group in App.AppManageInstance.GetDatas())
            {
                // Copied into a local so each click handler captures this iteration's group id.
                int groupId = group.Key;
                var item = new System.Windows.Forms.ToolStripMenuItem(group.Value, null, (s, e) => changeGroup(groupId));
                // Only the group currently shown gets a check mark, because the list is compared
                // with the displayed group id and not with the operation screen's selection.
                item.Checked = groupId == selectedGroupId;
                changeGroupMenuItem.DropDownItems.Add(item);
            }
        }

        /// <summary>タスクトレイのアイコンを消す</summary>
        public void RemoveTasktrayIcon()
        {
            // The icon is hidden before Dispose so it leaves the tray at once.
            notifyIcon.Visible = false;
            notifyIcon.Dispose();
        }

        #endregion

        #region メニューの処理

        /// <summary>表示中のグループに新しい付箋を作る</summary>
        public void CreateNewTag()
        {
            // チェック（データのリストア中は付箋の新規作成を禁止する）
            if (!App.CanCreate)
            {
                // App.CanCreate is false while restoreData runs, so this blocks new notes during a
                // restore.
                MessageBox.Show("実行中の他の操作(データのリストアなど)で、付箋の新規作成が禁止されています。他の操作を終えてから再度付箋の新規作成を行ってください。",
                    "TagTagMemo - 付箋の新規作成は禁止中",
                    MessageBoxButton.OK,
                    MessageBoxImage.Asterisk);
                return;
            }
            // TagManage.CreateTag の初期値で作る
            var tag = new Tag()
            {
                Classification = App.AppManageInstance.GetSelectedGroupId(),
                MonitorName = string.Empty,
                BackColor = "Yellow",
                Opacity = 1,
                NotifyTime = DateTime.MinValue,
                NotifySoundName = "",
                TextFont = "MS UI Gothic",
                TextFontSize = 9,
                TextFontWeight = "Normal",
                TextFontStyle = "Normal",
                TextColor = "Black",
                TextOpacity = 1,
                TextData = ""
            };
            var windowEdit = new WindowEdit(tag);
            windowEdit.Show();
            windowEdit.ViewModel.IsShowed = true;
        }

        /// <summary>表示グループを切り替える</summary>
        private void changeGroup(int groupId)
        {
            // PasteTags returns false when the shown notes could not be closed because one is
            // being edited; only the message reports it.
            if (!App.PasteTags(groupId))
            {
                MessageBox.Show("編集中の付箋があるため、付箋を閉じることができませんでした。", "TagTagMemo - 付箋を閉じることができません", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>操作画面を表示する（開いていれば前面に出す）</summary>
        private void showWindowOrder()
        {
            // App.WindowOrder is set by the WindowOrder constructor and cleared when that window
            // closes, so at most one operation screen exists and a second request only brings it
            // to the front.
            if (App.WindowOrder != null)
            { App.WindowOrder.Activate(); }
            else
            { new WindowOrder().Show(); }
        }

        /// <summary>設定データと付箋データを指定したフォルダーにコピーする</summary>
        private void backupData()
        {
            using (var dialog = new System.Windows.Forms.FolderBrowserDialog())
            {
                dialog.Description = "バックアップ先のフォルダーを選択してください";
                // Cancelling the folder dialog returns before anything is copied.
                if (dialog.ShowDialog() != System.Windows.Forms.DialogResult.OK)
                {
                    return;
                }
                try
                {
                    // The backup keeps the original file names, and overwrite is true, so a backup
                    // made into the same folder replaces the earlier one. If the first copy
                    // succeeds and the second fails, the folder holds only the settings file.
                    File.Copy(App.AppManageInstance.AppFilePath + "\\" + App.AppManageInstance.AppFileName,
                        Path.Combine(dialog.SelectedPath, App.AppManageInstance.AppFileName), true);
                    File.Copy(App.TagManageInstance.TagFilePath + "\\" + App.TagManageInstance.TagFileName,
                        Path.Combine(dialog.SelectedPath, App.TagManageInstance.TagFileName), true);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    // Only IO and access errors are caught and shown; any other exception
                    // propagates.
                    MessageBox.Show("データのバックアップに失敗しました。" + e.Message, "TagTagMemo - バックアップの失敗", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>バックアップした設定データと付箋データから復元する</summary>
        private void restoreData()
        {
            // Both files are chosen before anything changes, so cancelling either dialog leaves
            // the running data untouched.
            string appFileName = selectRestoreFile("リストアする設定データ(" + App.AppManageInstance.AppFileName + ")を選択してください");
            if (appFileName == null)
            {
                return;
            }
            string tagFileName = selectRestoreFile("リストアする付箋データ(" + App.TagManageInstance.TagFileName + ")を選択してください");
            if (tagFileName == null)
            {
                return;
            }

            // リストア中は付箋の編集と新規作成を禁止する
            App.CanEditTag = false;
            // Both flags are cleared before notes are closed, so no edit or new note can start
            // mid-restore; the finally block sets them back on every path, including the early
            // returns.
            App.CanCreate = false;
            try
            {
                // If any note is still being edited, the restore stops here, before any data has
                // been replaced.
                if (!WindowTagManage.CloseWindows())
                {
                    MessageBox.Show("編集中の付箋があるため、付箋を閉じることができませんでした。", "TagTagMemo - 付箋を閉じることができません", MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                // 失敗時はそれぞれがメッセージを出す
                if (!App.makeAppManagementInstance(true, appFileName) || !App.makeTagManageInstance(true, tagFileName))
                {
                    return;
                }
                // Notes are pasted from the new data, then timers restart, then the submenu is
                // rebuilt, because the restored group list may differ.
                App.pasteTags();
                App.TagManageInstance.TimerSetup();
                SetChangeGroupSubMenuItem();
            }
            finally
            {
                App.CanEditTag = true;
                App.CanCreate = true;
            }
        }

        /// <summary>リストアするファイルを選択する。キャンセル時は null</summary>
        private string selectRestoreFile(string title)
        {
            var openFileDialog = new Microsoft.Win32.OpenFileDialog();
            openFileDialog.Filter = "XMLファイル(*.xml)|*.xml";
            openFileDialog.Title = title;
            // The WPF dialog returns bool?, so both false and null (cancel) give null.
            return openFileDialog.ShowDialog() == true ? openFileDialog.FileName : null;
        }

        #endregion

        /// <summary>表示されない位置（全モニタの左上の外）に置く</summary>
        public void SetNonVisiblePosition()
        {
            // The virtual screen spans all monitors, so the window's corner goes 100 px left of
            // and above the leftmost and topmost edges. For example, with VirtualScreenLeft -1920,
            // Left becomes -2020.
            Left = SystemParameters.VirtualScreenLeft - 100;
            Top = SystemParameters.VirtualScreenTop - 100;
        }

        /// <summary>アプリケーションを直ちに終了する（後始末は App.OnExit）</summary>
        public void DoExit()
        {
            Application.Current.Shutdown();
        }
    }
}
