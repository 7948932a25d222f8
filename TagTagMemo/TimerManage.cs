/*
 * Schedules notifications by id so that only the earliest group holds live DoTimer instances in
 * dicSetTime, while later items wait in dicQueue with no timer. The earliest group is the items
 * within LimitTime seconds of the earliest time. SetNotifyTime places new items. RemoveDicItem
 * promotes the next group whenever an armed item fires or is cancelled, and ReceiveNotify, reached
 * from each DoTimer's event, removes the fired item and raises NotifyTimerAlarm. When every
 * waiting item is 41 or more days away, a placeholder 30-day alarm keyed Alarm30d is armed
 * instead, and its firing reruns the promotion check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace TagTagMemo
{
    public static class TimerManage
    {
        /// <summary>
        /// A window in seconds, applied through AddSeconds: times within 30 seconds of the earliest
        /// armed time are armed together.
        /// </summary>
        internal const Int32 LimitTime = 30;
        /// <summary>
        /// The pseudo-id under which the 30-day placeholder alarm is stored; ReceiveNotify raises
        /// no public event for it.
        /// </summary>
        internal const String Alarm30d = "30alarm";

        // 排他オブジェクト生成
        /// <summary>
        /// リスト操作時の排他オブジェクト
        /// </summary>
        private static readonly Object syncObject = new();

        /// <summary>
        /// 通知時刻がLimitTime以上(近)に到来する時刻の通知登録リスト
        /// key: 通知対象IDまたは30dayアラーム
        /// value: 通知時刻とIDまたは30dayアラーム
        /// </summary>
        internal static Dictionary<String, QueueTimer> dicQueue = new();

        /// <summary>
        /// 通知時刻がLimitTime以内に到来する時刻の通知登録リスト
        /// key: 通知対象IDまたは30dayアラーム
        /// value: 通知時刻とIDまたは30dayアラーム
        /// </summary>
        internal static Dictionary<String, QueueTimer> dicSetTime = new();

        // イベント
        /// <summary>
        /// タイマー鳴動通知イベント
        /// </summary>
        public static event EventHandler<TimerAlarmEventArgs>? NotifyTimerAlarm;

        #region デリゲート
        /// <summary>
        /// Dotimかシミュレーションかを切り分ける
        /// </summary>
        internal static Func<String, DoTimer> DoTimerGenerate { private get; set; } = (id) =>
        {
            // Each DoTimer is wired to handleNotifyTimerAlarm so its firing reaches ReceiveNotify;
            // a replacement factory must do the same, and RemoveDicItem unsubscribes that same
            // handler.
            var dotime = new DoTimer(id);
            dotime.NotifyTimerAlarm += handleNotifyTimerAlarm;
            return dotime;
        };

        #endregion

        /// <summary>
        /// 通知時刻セット
        /// LimitTime秒を境に、通知時刻セットするか、待機リストに追加する
        /// </summary>
        /// <param name="id"></param>
        /// <param name="notifyTime"></param>
        internal static void SetNotifyTime(String id, DateTime notifyTime)
        {
            // 30日アラーム通知前の序数日
            var limitDate = DateTime.Today.AddDays(41);

            // limitDate is 41 days after today's midnight. Dictionary.Add throws ArgumentException
            // if id is already a key of the dictionary it is added to.
            lock (syncObject)
            {
                if (dicSetTime.Count == 0)
                {
                    if (notifyTime < limitDate)
                    {
                        var doTimer = DoTimerGenerate(id);
                        doTimer.SetTimer(notifyTime);
                        var queueTimer = new QueueTimer(id, notifyTime, doTimer);
                        dicSetTime.Add(id, queueTimer);
                    }
                    else
                    {
                        // 30dayアラームを登録
                        var doTimer = DoTimerGenerate(Alarm30d);
                        // Uses Now, so the alarm fires 30 days after registration; when it fires,
                        // RemoveDicItem checks the queue again.
                        var notifyTime30d = DateTime.Now.AddDays(30);
                        doTimer.SetTimer(notifyTime30d);
                        var queueTimer = new QueueTimer(Alarm30d, notifyTime30d, doTimer);
                        dicSetTime.Add(Alarm30d, queueTimer);

                        // 待機リスト登録
                        var waitQueueTimer = new QueueTimer(id, notifyTime, null);
                        dicQueue.Add(id, waitQueueTimer);
                    }
                }
                else
                {
                    // With the 30-day alarm armed, every real item is waiting. The new item joins
                    // the queue, and removing the alarm reruns the empty-list branch of
                    // RemoveDicItem over the whole queue, which arms the earliest group or a fresh
                    // 30-day alarm.
                    if (dicSetTime.ContainsKey(Alarm30d))
                    {
                        var waitQueueTimer = new QueueTimer(id, notifyTime, null);
                        dicQueue.Add(id, waitQueueTimer);

                        RemoveDicItem(Alarm30d);

                    }
                    else
                    {
                        // 通知リスト上の最少日付を取得する
                        var minDate = dicSetTime.Min(n => n.Value.NotifyTime);

                        // 1.通知日付が通知リストに含まれている
                        if (notifyTime <= minDate && notifyTime.AddSeconds(LimitTime) >= minDate ||
                        notifyTime > minDate && notifyTime <= minDate.AddSeconds(LimitTime))
                        {
                            // With minDate 10:00:00, a new time from 09:59:30 to 10:00:30 is armed
                            // here beside the group. 09:59:00 falls to case 2 and 10:00:31 to case
                            // 3. The window is measured from the earliest armed time, not from the
                            // newest member.
                            var doTimer = DoTimerGenerate(id);
                            doTimer.SetTimer(notifyTime);
                            var queueTimer = new QueueTimer(id, notifyTime, doTimer);
                            dicSetTime.Add(id, queueTimer);
                        }
                        // 2.通知日付が通知リストより充分前の場合
                        else if (notifyTime < minDate && notifyTime.AddSeconds(LimitTime) < minDate)
                        {
                            // 待機リストに移動する
                            foreach (var item in dicSetTime)
                            {
                                // Each armed DoTimer is stopped, unsubscribed and nulled before
                                // its entry is queued, which keeps queued entries free of timers.
                                // Alarm30d cannot be here, because that case is handled above.
                                item.Value.DoTimerInstance!.RemoveNotifyTime();
                                item.Value.DoTimerInstance.NotifyTimerAlarm -= handleNotifyTimerAlarm;
                                item.Value.DoTimerInstance = null;
                                dicQueue.Add(item.Key, item.Value);
                            }
                            dicSetTime.Clear();

                            // 通知対象をセット
                            var doTimer = DoTimerGenerate(id);
                            doTimer.SetTimer(notifyTime);
                            var queueTimer = new QueueTimer(id, notifyTime, doTimer);
                            dicSetTime.Add(id, queueTimer);
                        }
                        // 3.通知日付が通知リストより充分後の場合
                        else if (notifyTime > minDate && notifyTime > minDate.AddSeconds(LimitTime))
                        {
                            // 待機リストに登録する
                            var waitQueueTimer = new QueueTimer(id, notifyTime, null);
                            // Parked with no timer; RemoveDicItem arms it once it falls within
                            // LimitTime of the earliest armed time.
                            dicQueue.Add(id, waitQueueTimer);
                        }

                    }
                }
            }
        }


        /// <summary>
        /// 通知受信 30dayアラーム以外
        /// </summary>
        /// <param name="e"></param>
        internal static void ReceiveNotify(TimerAlarmEventArgs e)
        {
            // Removing under the lock also promotes the next group, so the next timer is armed
            // before listeners hear of this one.
            lock (syncObject)
            {
                // ロックを待つ間にキャンセルされた、または待機リストに戻された通知は、もう通知リストに
                // 無いので何もしない（待機リストに戻ったものは、あとで張り直されたタイマーが通知する）
                if (!dicSetTime.ContainsKey(e.Id))
                {
                    return;
                }
                RemoveDicItem(e.Id);
            }

            // Raised after the lock is released, so handlers never run while syncObject is held.
            if (e.Id != Alarm30d)
            {
                OnNotifyTimerAlarm(e);
            }
        }

        /// <summary>
        /// The lists are copied under the lock; each CancelTimer call then locks separately.
        /// </summary>
        internal static void CancelAllTimer()
        {
            // Keys are copied first because CancelTimer changes both dictionaries while promoting
            // queued items, and under the lock because a timer callback may be changing them too.
            Dictionary<String, QueueTimer> _dicQueue = new();
            lock (syncObject)
            {
                foreach (var item in dicQueue)
                {
                    _dicQueue.Add(item.Key, item.Value);
                }
            }
            
            // Queued items are cancelled first, so the later removals from dicSetTime find an
            // empty queue and promote nothing.
            foreach (var item in _dicQueue)
            {
                CancelTimer(item.Key);
            }

            Dictionary<String, QueueTimer> _dicSetTime = new();
            lock (syncObject)
            {
                foreach (var item in dicSetTime)
                {
                    _dicSetTime.Add(item.Key, item.Value);
                }
            }

            // An id already gone, such as Alarm30d dropped with the last queued item or one that
            // fired in between, matches neither dictionary, so CancelTimer does nothing.
            foreach (var item in _dicSetTime)
            {
                CancelTimer(item.Key);
            }
        }

        /// <summary>
        /// 通知キャンセル
        /// </summary>
        /// <param name="id"></param>
        internal static void CancelTimer(String id)
        {
            lock (syncObject)
            {
                // RemoveDicItem needs the id in dicSetTime, because its indexer throws
                // KeyNotFoundException otherwise. It stops the timer and may promote queued items;
                // an unknown id changes nothing.
                if (dicSetTime.Count > 0 && dicSetTime.ContainsKey(id))
                {
                    RemoveDicItem(id);
                }
                else if (dicQueue.Count > 0 && dicQueue.ContainsKey(id))
                {
                    dicQueue.Remove(id);

                    // 30dayアラームの場合で新しい通知時刻のスケジューリング結果が全て待機にあるときは30dayアラームを削除する
                    if (dicSetTime.ContainsKey(Alarm30d) && dicQueue.Count == 0)
                    {
                        // With nothing queued, the placeholder alarm guards nothing; RemoveDicItem
                        // then finds both lists empty and arms nothing.
                        RemoveDicItem(Alarm30d);
                    }
                }
            }
        }

        /// <summary>
        ///  辞書から指定項目を削除する
        /// </summary>
        /// <param name="id"></param>
        internal static void RemoveDicItem(String id)
        {
            // 削除項目に含まれてDoTimer削除
            dicSetTime[id].DoTimerInstance!.RemoveNotifyTime();

            // イベント解除
            dicSetTime[id].DoTimerInstance!.NotifyTimerAlarm -= handleNotifyTimerAlarm;

            // 通知リストからアイテムを削除
            dicSetTime.Remove(id);

            // 通知リストを確認し、全て削除されていて、待機リストにアイテムがある場合
            if (dicSetTime.Count == 0 && dicQueue.Count > 0)
            {

                // 待機リスト上の最少日付を取得する
                var minDate = dicQueue.Min(n => n.Value.NotifyTime);

                // 30dayアラームの期限内に通知時刻があるか？
                var limitDate = DateTime.Today.AddDays(41);
                // The armed list has just emptied. With queued times of 5 days, 5 days plus 20
                // seconds and 6 days from now, the first two are armed together and the third
                // stays queued. If the earliest were 50 days away, a 30-day alarm would be armed
                // and the queue kept.
                if (minDate < limitDate)
                {
                    // 待機リスト上最少日付から30秒以内のアイテムを通知リストに転送する
                    Dictionary<String, QueueTimer> _dicQueue = new();
                    // The queue is copied because the loop removes from dicQueue, and changing a
                    // dictionary during its enumeration throws.
                    foreach (var itemQueue in dicQueue)
                    {
                        _dicQueue.Add(itemQueue.Key, itemQueue.Value);
                    }
                    var firstDateItem = _dicQueue.Where(n => n.Value.NotifyTime <= minDate.AddSeconds(LimitTime));
                    foreach (var item in firstDateItem)
                    {
                        // 通知リストに新規登録
                        var doTimer = DoTimerGenerate(item.Key);
                        doTimer.SetTimer(item.Value.NotifyTime);
                        var queueTimer = new QueueTimer(item.Key, item.Value.NotifyTime, doTimer);
                        dicSetTime.Add(item.Key, queueTimer);

                        // 待機リストから削除
                        dicQueue.Remove(item.Key);
                    };
                }
                else
                {
                    // 待機リストのアイテムが全て30dayアラーム以上の場合は、30dayアラームを登録する
                    var doTimer = DoTimerGenerate(Alarm30d);
                    var notifyTime30d = DateTime.Now.AddDays(30);
                    doTimer.SetTimer(notifyTime30d);
                    var queueTimer = new QueueTimer(Alarm30d, notifyTime30d, doTimer);
                    dicSetTime.Add(Alarm30d, queueTimer);

                    //待機リストは変更しない
                }
            }
            else if (dicSetTime.Count > 0 && dicQueue.Count > 0)
            {
                // 通知リスト上の最少日付を取得する
                var firstDate = dicSetTime.Min(n => n.Value.NotifyTime);

                // 待機リストから次回通知から一番近いアイテムより30秒以内の通知対象を通知リストに転送する
                if (dicQueue.Where(n => n.Value.NotifyTime <= firstDate.AddSeconds(LimitTime)).Count() > 0)
                {
                    // Armed items remain, so queued items at or before the earliest armed time
                    // plus LimitTime join them. If 10:00:00 was removed and 10:00:25 is now
                    // earliest, a queued 10:00:40 is armed.
                    Dictionary<String, QueueTimer> _dicQueue = new();
                    foreach (var itemQueue in dicQueue)
                    {
                        _dicQueue.Add(itemQueue.Key, itemQueue.Value);
                    }

                    foreach (var item in _dicQueue.Where(n => n.Value.NotifyTime <= firstDate.AddSeconds(LimitTime)))
                    {
                        // 通知リストに新規登録
                        var doTimer = DoTimerGenerate(item.Key);
                        doTimer.SetTimer(item.Value.NotifyTime);
                        var queueTimer = new QueueTimer(item.Key, item.Value.NotifyTime, doTimer);
                        dicSetTime.Add(item.Key, queueTimer);

                        // 待機リストから削除
                        dicQueue.Remove(item.Key);
                    }
                }
            }
        }

        /// <summary>
        /// 通知対象が存在するかの確認
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        internal static Boolean IsTimer(string id)
        {
            // A waiting item counts even though it has no DoTimer, and the Alarm30d key also
            // returns true.
            Boolean result = false;

            if (dicSetTime.ContainsKey(id) || dicQueue.ContainsKey(id))
            { result = true; }

            return result;
        }

        /// <summary>
        /// タイマー鳴動通知イベント受信
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private static void handleNotifyTimerAlarm(object? sender, TimerAlarmEventArgs e)
        {
            ReceiveNotify(e);
        }

        #region イベント呼出し
        /// <summary>
        /// タイマー鳴動通知イベント
        /// </summary>
        private static void OnNotifyTimerAlarm(TimerAlarmEventArgs e)
        {
            // The sender is null because the class is static; with no subscribers nothing happens.
            NotifyTimerAlarm?.Invoke(null, e);
        }

        #endregion

    }
}
