/*
 * Runs a single-instance WPF tray application for sticky notes. Startup takes a named mutex,
 * builds the settings object and then the note manager, wires timer and power events, creates a
 * hidden main window and opens the notes of the selected group. The two static manager instances
 * are shared by every method here and by the windows, and the note manager's format check reads
 * the settings object, so settings must be built first. Timer alarms arrive through
 * handleNotifyTimer, PasteTags swaps the visible group, and PasteTagsAroundGroups cycles groups
 * with a nested dispatcher loop. OnExit undoes the startup wiring and clears the static
 * references.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Xml;
using System.Collections.Generic;
using AppManagement;
using TagManagement;
using Microsoft.Win32;
using IGroupCheckInterface;

#pragma warning disable CS1591

namespace TagTagMemo
{
    public partial class App : Application
    {
        // 多重起動の防止
        static Mutex mutex;

        /// <summary>アプリ管理オブジェクト</summary>
        public static TagManage TagManageInstance { get; private set; }
        /// <summary>アプリケーション全体管理オブジェクト</summary>
        public static AppManage AppManageInstance { get; private set; }

        /// <summary>
        /// Hidden window made by createMainWindow that carries the tray icon and the group submenu;
        /// it is null before startup reaches createMainWindow and again after OnExit.
        /// </summary>
        public static MainWindow BaseWindow { get; private set; }

        public static Window WindowAbout { get; set; }
        /// <summary>
        /// Held as Window, but PasteTags casts it to the WindowOrder type, so only that type may be
        /// stored here; PasteTags skips it when it is null.
        /// </summary>
        public static Window WindowOrder { get; set; }

        /// <summary>
        /// Starts as true, so notes can be edited until something sets CanEditTag to false.
        /// </summary>
        private static bool canEditTag = true;

        /// <summary>false を設定すると付箋図形の編集作業（中央部をドラッグしての移動、右下部分のドラッグによる拡大縮小、付箋中央部でのダブルクリックで編集モード移行）を行えないようにする。true を設定すると付箋図形の編集作業を行えるようにする。</summary>
        public static bool CanEditTag { get { return canEditTag; } set { canEditTag = value; } }

        private static bool canCreate = true;

        /// <summary>false を設定すると新しい付箋を作れないようにする。true を設定すると新しい付箋を作れるようにする。</summary>
        public static bool CanCreate { get { return canCreate; } set { canCreate = value; } }

        // App が終わるときの処理
        protected override void OnExit(ExitEventArgs e)
        {
            // Null when this process never owned the mutex, so the release below is not attempted
            // without ownership.
            if (mutex == null)
            {
                // タスクトレイからアプリを終了する時は mutex = null 済み
                return;
            }
            // Timers and the resume handler are detached first, because the managers they call are
            // cleared further down.
            TimerManage.CancelAllTimer();           // タイマーを全停止
            SystemEvents.PowerModeChanged -= powerModeChanged;
            
            // ReleaseMutex must run on the thread that acquired it in OnStartup; after Close the
            // name is free for the next instance.
            mutex.ReleaseMutex();
            mutex.Close();
            mutex = null;

            if (BaseWindow != null)
            {
                BaseWindow.RemoveTasktrayIcon();    // タスクトレイのアイコンを消す 
            }
            // インスタンスの後始末
            TimerManage.NotifyTimerAlarm -= handleNotifyTimer;
            TagManageInstance = null;
            AppManageInstance = null;
            WindowAbout = null;
            WindowOrder = null;
            BaseWindow = null;
        }
        // プログラム起動時の処理
        protected override void OnStartup(StartupEventArgs e)
        {
            // A named mutex is visible to other processes; WaitOne with a zero timeout tests for
            // it without blocking and returns false when another running instance already holds
            // it.
            mutex = new Mutex(false, "MutexTest-{6ef5c3d3-8c6c-4410-83e1-53c867df4677}");
            if (mutex.WaitOne(0, false) == false)
            {
                // The mutex is cleared before Shutdown so that OnExit returns at once and leaves
                // the other instance's mutex alone.
                mutex.Close();
                mutex = null;
                Shutdown(); // アプリケーション終了
                return;
            }

            // アプリ管理オブジェクトを生成
            if (makeAppManagementInstance() == false)
            {
                // A failed load or a declined conversion ends startup here, before any handler is
                // attached.
                Shutdown();
                return;
            }

            //付箋通知時間管理
            TimerManage.NotifyTimerAlarm += handleNotifyTimer;  // 通知時間イベントハンドル（TimerManage からの通知アラーム）を追加

            // With no arguments this builds a new TagManage and checks it against
            // AppManageInstance, so it needs the settings object created above.
            if (makeTagManageInstance() == false)
            {
                Shutdown();
                return;
            }

            // Subscribed only after both managers exist, because powerModeChanged calls
            // TagManageInstance.ResetTimer.
            SystemEvents.PowerModeChanged += powerModeChanged;

            createMainWindow();             // メインウィンドウ作成           

            pasteTags();                    // 付箋を作成

            // Timers are started last, after the hidden window and the note windows exist, since
            // an alarm calls WindowTagManage.TagFlash and may show message boxes.
            TagManageInstance.TimerSetup(); // タイマーをセットアップ
        }

        /// <summary>
        /// Shows the exception type and message, marks it handled so WPF does not end the process
        /// abruptly, then shuts down through the normal OnExit path.
        /// </summary>
        private void Application_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            MessageBox.Show(e.Exception.GetType().ToString() + ":" + e.Exception.Message, "TagTagMemo", MessageBoxButton.OK, MessageBoxImage.Error);

            e.Handled = true;
            // アプリケーションを終了させる
            Shutdown();
        }

        /// <summary>コンピュータのスリープ状態時の復帰時にタイマーを再設定する</summary>
        private void powerModeChanged(object sender, PowerModeChangedEventArgs e)
        {
            // Only Resume is acted on; every other power mode is ignored.
            switch (e.Mode)
            {
                case PowerModes.Resume:         // Resume（発生・復帰時）
                    TagManageInstance.ResetTimer(); // タイマーを再設定
                    break;
            }
        }

        /// <summary>
        /// 通知時間になった付箋の表示
        /// </summary>
        /// <param name="sender">イベント送出者</param>
        /// <param name="e">イベント情報</param>
        private void handleNotifyTimer(object sender, TimerAlarmEventArgs e)
        {
            // The note id in e selects the note's sound, text and window. The notify time is
            // cleared first, before the blocking message boxes below.
            TagManageInstance.VoidNotifyTime(e.Id); // 付箋の通知時間をクリアする
            string soundFileName = TagManageInstance.GetNotifySoundFile(e.Id);
            // An empty name means no sound is set. Play can throw InvalidOperationException for a
            // file that is not a valid .wav and FileNotFoundException for a missing one; either
            // one only produces a warning, and the alarm goes on.
            if (soundFileName != "")
            {
                System.Media.SoundPlayer soundPlayer = new System.Media.SoundPlayer(soundFileName);
                try
                {
                    soundPlayer.Play();
                }
                catch (System.InvalidOperationException)
                {
                    MessageBox.Show("サウンド通知として指定された.wav ファイルが正しい .wav ファイルの形式ではありませんでした。付箋の内容「" + TagManageInstance.GetData(e.Id).TextData + "」", "TagTagMemo - サウンド通知の .wav ファイルの形式が不正", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
                catch (FileNotFoundException)
                {
                    MessageBox.Show("サウンド通知として指定された.wav ファイルが見つかりませんでした。ファイルが削除された・メディアが外されている・ファイルサーバーが停止している、可能性があります。付箋の内容「" + TagManageInstance.GetData(e.Id).TextData + "」", "TagTagMemo - サウンド通知の .wav ファイルが見つかりません", MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            }
            // A popup shows when the note asks for one, or whenever the alarm was overdue; for
            // example, popup off with IsPastTimes true still shows the "passed while stopped"
            // text.
            if (TagManageInstance.IsNotifyTimePopup(e.Id) || e.IsPastTimes)
            {
                Tag tag = TagManageInstance.GetData(e.Id);
                string message = "";
                if (e.IsPastTimes)
                {
                    message = "停止中に指定された通知時間を経過していました。付箋のメモ内容「";
                }
                else
                {
                    message = "通知時間になりました。付箋のメモ内容「";
                }
                message += tag.TextData + "」";
                MessageBox.Show(message, "TagTagMemo - タイマー通知", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // The note flashes on every alarm, after any message box above has been dismissed.
            WindowTagManage.TagFlash(e.Id); // 通知時間
        }

        /// <summary>アプリ管理用オブジェクトを生成する</summary>
        /// <param name="isRestore">アプリ管理用オブジェクトを新規作成の時は false を設定、設定ファイルから作成の時は true を設定する。</param>
        /// <param name="fileName">isRestore == true の時は設定ファイルのフルパスでのパスファイル名を、false の時は "" を指定する。</param>
        /// <returns>アプリ管理用オブジェクトの作成に成功した時は true を、失敗した時は false を返す。</returns>
        internal static bool makeAppManagementInstance(bool isRestore = false, string fileName = "")
        {
            try
            {
                // A restore without a file name fails at once and leaves the current instance
                // untouched.
                if (isRestore == true && fileName == "")
                {
                    return false;
                }
                if (isRestore == false)
                {
                    AppManageInstance = new AppManage();                    // 新規作成
                }
                else
                {
                    // Restore reloads into the existing AppManageInstance, so it needs an instance
                    // made by an earlier call without arguments.
                    AppManageInstance.XmlRestore(fileName);                 // XMLから作成
                }
            }
            catch (XmlException e)
            {
                MessageBox.Show("アプリケーション設定データに無効な文字が入っています。" + e.Message, "TagTagMemo - アプリケーション設定データ中に無効な文字があります", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            // CheckVersion returns -1 for an older format, which is only announced and then
            // converted. It returns 1 for a newer format, which needs the user's consent or the
            // load fails. Any other value passes silently; for example, ver 1 with the answer No
            // returns false.
            int ver = AppManageInstance.CheckVersion();                     // 読み込んだアプリ管理バージョンの確認
            if (ver != -1)
            {
                if (ver == 1)
                {
                    if (MessageBox.Show("保存されている設定データの形式がこのプログラムで対象とする形式より新しいものです。このプログラムの対象形式に変換してよろしいですか？（対応していない設定内容が消える可能性があります）", "TagTagMemo - 設定データ変換（対象とするものより新しい）", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        MessageBox.Show("設定データを利用できないため終了します", "TagTagMemo - 終了通知（設定データ変換の不許可）", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
            }
            else
            {
                MessageBox.Show("保存されている設定データの形式が古いので変換を行います", "TagTagMemo - 設定データ変換", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            AppManageInstance.CheckFormat(isRestore);     // 整合性チェック
            return true;
        }
        /// <summary>付箋管理用オブジェクトを生成する</summary>
        /// <param name="isRestore">付箋管理用オブジェクトを新規作成の時は false を設定、付箋ファイルから作成の時は true を設定する。</param>
        /// <param name="fileName">isRestore == true の時は付箋ファイルのフルパスでのパスファイル名を、false の時は "" を指定する。</param>
        /// <returns>付箋管理用オブジェクトの作成に成功した時は true を、失敗した時は false を返す。</returns>
        internal static bool makeTagManageInstance(bool isRestore = false, string fileName = "")
        {
            try
            {
                if (isRestore == true && fileName == "")
                {
                    return false;
                }
                if (isRestore == false)
                {
                    TagManageInstance = new TagManage();
                }
                else
                {
                    // Running timers are cancelled before the reload so that none fires for notes
                    // of the data being replaced.
                    TimerManage.CancelAllTimer();
                    TagManageInstance.XmlRestore(fileName);
                }
            }
            catch (XmlException e)
            {
                MessageBox.Show("付箋データに無効な文字が入っています。" + e.Message, "TagTagMemo - 付箋データ中に無効な文字があります", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
            int ver = TagManageInstance.CheckVersion();                     // 読み込んだ付箋管理バージョンの確認
            if (ver != -1)
            {
                if (ver == 1)
                {
                    if (MessageBox.Show("保存されている付箋データの形式がこのプログラムで対象とする形式より新しいものです。このプログラムの対象形式に変換してよろしいですか？（対応していない付箋設定の内容が消える可能性があります）", "TagTagMemo - 付箋データ変換（対象とするものより新しい）", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                    {
                        MessageBox.Show("付箋データを利用できないため終了します", "TagTagMemo - 終了通知（設定データ変換の不許可）", MessageBoxButton.OK, MessageBoxImage.Information);
                        return false;
                    }
                }
            }
            else
            {
                MessageBox.Show("保存されている付箋データの形式が古いので変換を行います", "TagTagMemo - 付箋データ変換", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            // ここから引数 isRestore
            if (isRestore == false)
            {
                // The timer callbacks are attached only when a new instance is built; a restore
                // reuses the instance and the callbacks set on it earlier.
                TagManageInstance.TimerSetCall = (id, notifyTime) => TimerManage.SetNotifyTime(id, notifyTime);
                TagManageInstance.CancelAllTimer = () => TimerManage.CancelAllTimer();
            }
            try
            {
                // The check receives the settings object, which is why settings are loaded first;
                // an XmlException here becomes a warning and false.
                TagManageInstance.CheckFormat(AppManageInstance);
            }
            catch (XmlException)
            {
                MessageBox.Show("付箋データの XML 文書形式が不正です。付箋データを利用できないため終了します", "TagTagManage - 終了通知（付箋データの XML 文書形式が不正）", MessageBoxButton.OK, MessageBoxImage.Warning);
                return false;
            }
            return true;
        }
        /// <summary>指定したグループの付箋を作成する</summary>
        internal static void pasteTags()
        {
            // Startup variant: no note windows are open yet, so unlike PasteTags it neither closes
            // windows nor changes the selected group.
            List<Tag> tagList = TagManageInstance.GetBelongDatas(AppManageInstance.GetSelectedGroupId());       // 現在見ているグループの付箋を生成する
            tagList.ForEach(x =>
            {
                WindowTag t = new WindowTag(x);
                t.Show();
                t.ViewModel.IsShowed = true;
            });
        }
        /// <summary>指定したグループの付箋を作成する</summary>
        public static bool PasteTags(int group)
        {
            // Nothing has changed yet when this returns false, so the current group stays on
            // screen.
            bool ret = WindowTagManage.CloseWindows();        // 一旦全部の付箋を閉じる
            if (ret == false)
            {
                return false;           // 編集中の付箋があるため、付箋を閉じることができず中止した
            }
            List<Tag> tagList = App.TagManageInstance.GetBelongDatas(group);   // 指定したグループの付箋を全部開く
            // The new group is stored in the settings and in the order window before the windows
            // open, so both agree with what is shown.
            App.AppManageInstance.SetSelectedGroupId(group);
            if (WindowOrder != null)
            {
                ((WindowOrder)WindowOrder).ViewModel.SelectedGroupId = group;
            }
            tagList.ForEach(x =>
            {
                WindowTag t = new WindowTag(x);
                t.Show();
                t.ViewModel.IsShowed = true;
            });
            App.BaseWindow.SetChangeGroupSubMenuItem(); // グループ表示処理切り替えのサブメニューを作り直す
            return true;
        }
        /// <summary>付箋を周期的にグループ表示させる</summary>
        /// <param name="interval">グループ表示させる間隔の秒数</param>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Style", "IDE0022:メソッド本体の代わりに式本体にする", Justification = "<保留中>")]
        public static void PasteTagsAroundGroups(float interval)
        {
            int selGroupId = AppManageInstance.GetSelectedGroupId();    // Arounds を中止しても、もとの表示に戻すために選択中のグループidを格納する
            try
            {
                // Groups are visited in the settings data's order; keys that TagManage does not
                // know as groups are skipped without waiting. Exceptions are the only way out of
                // the ForEach lambda: InvalidOperationException when notes could not be closed,
                // OperationCanceledException when the app is shutting down.
                AppManageInstance.GetDatas().ForEach(x =>
                {
                    if (TagManageInstance.IsGroupId(x.Key))
                    {
                        if (!App.PasteTags(x.Key))
                        {
                            throw new InvalidOperationException();
                        }
                        else
                        {
                            WindowTagManage.TagsResetTopMost();   // 付箋のTopMostを再設定する（BaseWindow から 編集中の付箋へのフォーカスを付箋に戻す処理）
                        }
                        // 表示間隔の秒数だけ待つ。待つ間もメッセージを処理するので、付箋は描画され操作もできる
                        var frame = new DispatcherFrame();
                        // PushFrame runs a nested message loop until the timer's Tick sets
                        // Continue to false; with interval 2.5, each group stays up about 2.5
                        // seconds.
                        var timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(interval) };
                        timer.Tick += (s, e) => { timer.Stop(); frame.Continue = false; };
                        timer.Start();
                        Dispatcher.PushFrame(frame);
                        // 待つ間にアプリが終了したときは、巡回をやめる（後始末は OnExit で済んでいる）
                        if (Current.Dispatcher.HasShutdownStarted)
                        {
                            throw new OperationCanceledException();
                        }
                    }
                });
            }
            catch (InvalidOperationException)
            {
                MessageBox.Show("編集中の付箋があるため、付箋を閉じることができませんでした。", "TagTagMemo - 付箋を閉じることができません", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            catch (OperationCanceledException)
            {
                // Returning here skips the restore below, because the windows and managers have
                // already been cleared.
                return;
            }
            // Runs after a normal finish and after a stop by an edited note alike, so the view
            // returns to the group that was selected.
            App.PasteTags(selGroupId);
        }

        /// <summary>初期表示用の隠しウィンドウを作る</summary>
        private void createMainWindow()
        {
            // A 1×1, fully transparent tool window hidden from the taskbar stays effectively
            // invisible while still carrying the tray icon and its menus.
            BaseWindow = new MainWindow();
            BaseWindow.Width = 1;                       // メインウィンドウのサイズは 1dot×1dot で
            BaseWindow.Height = 1;
            BaseWindow.SetNonVisiblePosition();         // メインウィンドウの表示位置をウィンドウの後ろにもしていく
            BaseWindow.Opacity = 0;                     // 隠しウィンドウのため透明にする
            BaseWindow.ShowInTaskbar = false;           // タスクバーに表示させない
            BaseWindow.WindowStyle = WindowStyle.ToolWindow;    // タイトルバー要素なしのスタイルにする
            BaseWindow.Show();                          // メインウィンドウの表示
        }

        /// <summary>シャットダウンなどのアプリケーション終了時にセッション管理による終了でメッセージを出して止まらないように無理やり終わらせる</summary>
        private void Application_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            // e.Cancel is left unchanged, so the session end goes ahead once DoExit returns.
            BaseWindow.DoExit();
        }
    }
}
