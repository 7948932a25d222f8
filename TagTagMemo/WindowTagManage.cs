/*
 * Keeps a process-wide registry of open tag windows keyed by string id. Callers use it to add,
 * find and remove windows, and to broadcast one action to every registered window: top-most
 * changes, modified-date visibility, opacity reset, position fixes or activation. Closing all
 * windows is refused while any window's view model reports editing, and otherwise runs over a copy
 * of the registry. TagFlash blinks one window by id and ignores ids that are not registered.
 * TimerAlarmEventArgs carries an id and a flag, both fixed at construction.
 */
using System;
using System.Collections.Generic;

namespace TagTagMemo
{
    /// <summary>
    /// タグウインドウ管理
    /// </summary>
    public static class WindowTagManage
    {
        /// <summary>
        /// ウインドウ管理領域
        /// </summary>
        internal static Dictionary<string, IWindowTag> dicWindowTag = new Dictionary<string, IWindowTag>();

        /// <summary>
        /// 追加
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="window">ウインドウ</param>
        public static void Add(string key, IWindowTag window)
        {
            // Dictionary.Add throws ArgumentException when the key is already registered, so each
            // id maps to at most one window.
            dicWindowTag.Add(key, window);
        }

        /// <summary>
        /// 検索
        /// </summary>
        /// <param name="key">キー</param>
        public static IWindowTag Search(string key)
        {
            // The indexer throws KeyNotFoundException for an unknown key; TagFlash checks
            // ContainsKey first for this reason.
            return dicWindowTag[key];
        }

        /// <summary>
        /// 削除
        /// </summary>
        /// <param name="key">キー</param>
        /// <exception cref="KeyNotFoundException">キーが見つからない場合</exception>
        public static void Remove(string key)
        {
            // Remove returns false for a missing key, and that is turned into an exception so
            // removing an unregistered id is reported rather than ignored.
            if (!dicWindowTag.Remove(key))
            {
                throw new KeyNotFoundException("Remove key not found");
            }
        }

        /// <summary>
        /// ウインドウタグ取得
        /// </summary>
        /// <returns>ウインドウタグリスト</returns>
        public static List<IWindowTag> GetWindowTags()
        {
            // A new list is returned, so callers can iterate it even while windows are added to or
            // removed from the registry.
            var result = new List<IWindowTag>();

            foreach (var item in dicWindowTag)
            {
                result.Add(item.Value);
            }

            return result;
        }

        /// <summary>
        /// 指定キーの存在確認
        /// </summary>
        /// <param name="key">キー</param>
        /// <returns>判定結果</returns>
        public static bool ContainsKey(string key)
        {
            return dicWindowTag.ContainsKey(key);
        }

        /// <summary>
        /// ウインドウクローズ
        /// </summary>
        /// <returns>結果</returns>
        public static bool CloseWindows()
        {
            // タグ情報の編集中フラグを立てている、ウインドウが無い事を確認
            if (!hasNoEdittingWindowTags())
            {
                // Nothing is closed while any window is being edited, and the false result tells
                // the caller the close was refused.
                return false;
            }

            // 反復処理中にdictionaryの要素を削除利用とするとエラーになるため、コピーを作成、コピーに対して反復処理
            var copyDic = new Dictionary<string, IWindowTag>();
            foreach (var key in dicWindowTag)
            {
                copyDic.Add(key.Key, key.Value);
            }

            // タグウインドウをすべて閉じる
            foreach (var key in copyDic)
            {
                key.Value.Close();
            }

            // True means Close was called on every window registered when the method started.
            return true;
        }
        
        /// <summary>
        /// 編集中のタグウインドウが無いか
        /// </summary>
        /// <returns>判定結果</returns>
        internal static bool hasNoEdittingWindowTags()
        {
            // 1つ以上の編集中のウインドウが存在する場合
            bool result = true;
            // An empty registry returns true.
            foreach (var k in dicWindowTag)
            {
                // The first editing window decides the result, and the remaining windows are not
                // checked.
                if (k.Value.ViewModel.IsEditting)
                {
                    result = false;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// タグを一時的な最前面の解除
        /// </summary>
        public static void TagsProvisionalReleaseTopMost()
        {
            // This and the other broadcast loops below iterate the live dictionary, so the view
            // model methods they call must not add or remove registry entries.
            foreach (var key in dicWindowTag)
            {
                key.Value.ViewModel.ProvisionalReleaseTopMost();
            }
        }

        /// <summary>
        /// タグの最前面のリセット
        /// </summary>
        public static void TagsResetTopMost()
        {
            foreach (var key in dicWindowTag)
            {
                key.Value.ViewModel.ResetTopMost();
            }
        }

        /// <summary>
        /// タグのアクティブにする
        /// </summary>
        public static void TagsActivate()
        {
            foreach (var key in dicWindowTag)
            {
                key.Value.Activate();
            }
        }

        /// <summary>
        /// タグの更新日時の表示設定
        /// </summary>
        /// <param name="displayMode">モード</param>
        public static void SetTagsModifiedDate(AppManagement.DisplayMode displayMode)
        {
            // Every mode other than Off shows the date.
            if(displayMode == AppManagement.DisplayMode.Off)
            {
                // Off hides the modified date on every registered window.
                TagsHideModifiedDate();
            }
            else
            {
                TagsShowModifiedDate();
            }
        }

        /// <summary>
        /// タグの更新日時の非表示
        /// </summary>
        public static void TagsHideModifiedDate()
        {
            foreach (var key in dicWindowTag)
            {
                key.Value.ViewModel.HideModifiedDate();

            }
        }

        /// <summary>
        /// タグの更新日時の表示
        /// </summary>
        public static void TagsShowModifiedDate()
        {
            foreach (var key in dicWindowTag)
            {
                key.Value.ViewModel.ShowModifiedDate();

            }
        }

        /// <summary>
        /// マウスオーバー時の色の変更を通知
        /// </summary>
        public static void NotifyTagsMouseOverBrush()
        {
            foreach (var key in dicWindowTag)
            {
                key.Value.ViewModel.RaiseMouseOverBrushChanged();
            }
        }

        /// <summary>
        /// タグの透過の設定値を戻す
        /// </summary>
        public static void TagsResetOpacity()
        {
            foreach (var key in WindowTagManage.dicWindowTag)
            {
                // The same opacity, 1, is passed to every window's view model.
                key.Value.ViewModel.SetOpacity(1);
            }
        }

        /// <summary>
        /// タグの表示位置を修正
        /// </summary>
        public static void TagsSetDisplayablePosition()
        {
            foreach (var key  in dicWindowTag)
            {
                // Each view model adjusts its own window's position.
                key.Value.ViewModel.SetDisplayablePosition();
            }
        }
        
        /// <summary>
        /// ウインドウの点滅
        /// </summary>
        /// <param name="id">ノードId</param>
        public static void TagFlash(string id)
        {
            try
            {
                // An unknown id does nothing, and the catch also swallows a KeyNotFoundException
                // raised anywhere inside Search or Flash.
                if (ContainsKey(id))
                {
                    Search(id).Flash();
                }
            }
            catch (KeyNotFoundException)
            {
                // 無視
            }
        }
    }

    /// <summary>
    /// タイマー警報状態変更イベント引数
    /// </summary>
    public class TimerAlarmEventArgs : EventArgs
    {
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="id">Id</param>
        /// <param name="isPastTimes">点滅確認</param>
        public TimerAlarmEventArgs(string id, bool isPastTimes)
        {
            // Both values are set only here and exposed read-only through the properties below.
            this.id = id;
            this.isPastTimes = isPastTimes;
        }
        private string id;
        public string Id { get { return id; } }

        private bool isPastTimes;
        public bool IsPastTimes { get { return isPastTimes; } }
    }
}
