/*
 * Holds one scheduled notification: its id, its time and the DoTimer driving it. TimerManage gives
 * armed entries a DoTimer and leaves waiting ones with null.
 */
using System;

namespace TagTagMemo
{
    internal class QueueTimer
    {
        #region プロパティ
        /// <summary>
        /// 通知対象ID
        /// </summary>
        internal String Id { get; set; }

        /// <summary>
        /// 通知時刻
        /// </summary>
        internal DateTime NotifyTime { get; set; }

        /// <summary>
        /// タイマー戻り値の処理クラスのインスタンス
        /// </summary>
        internal DoTimer? DoTimerInstance { get; set; }

        #endregion

        #region コンストラクタ
        /// <summary>
        /// The doTimer argument may be null, and none of the values are checked.
        /// </summary>
        internal QueueTimer(String id, DateTime notifyTime, DoTimer? doTimer)
        {
            Id = id;
            NotifyTime = notifyTime;
            DoTimerInstance = doTimer;
        }
        #endregion
    }
}
