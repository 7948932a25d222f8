/*
 * Tests for the static TimerManage scheduler. The constructor swaps DoTimerGenerate for
 * RecordingTimer, which records each armed id and its time instead of starting a timer. State
 * checks that record against dicSetTime and also lists the queue in dicQueue, while Fire imitates
 * a timer callback through ReceiveNotify. Because all TimerManage state is static, each test
 * clears it before and after, Dispose restores the real generator, and the collection does not run
 * in parallel with other tests. The tests cover firing order, which reminders are armed or queued,
 * cancellation, a stale callback, the far-future placeholder and one run with the real timer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Xunit;

namespace TagTagMemo.Tests
{
    /// <summary>TimerManage は static なので、このコレクションは他と並行して走らせない</summary>
    [CollectionDefinition(nameof(TimerManageTests), DisableParallelization = true)]
    public class TimerManageCollection { }

    /// <summary>タイマーを張らずに、張られている通知（ID → 時刻）を記録する DoTimer</summary>
    internal class RecordingTimer : DoTimer
    {
        /// <summary>
        /// This is static and shared across tests, so Clear empties it.
        /// </summary>
        internal static readonly Dictionary<string, DateTime> Armed = new();
        private readonly string id;

        internal RecordingTimer(string id) : base(id) { this.id = id; }

        /// <summary>
        /// Dictionary.Add throws on an id that is already present, so arming an id twice fails the
        /// test.
        /// </summary>
        internal override void SetTimer(DateTime notifyTime) { Armed.Add(id, notifyTime); }

        internal override void RemoveNotifyTime() { Assert.True(Armed.Remove(id), id + " は張られていない"); }
    }

    /// <summary>通知時刻のスケジューラー</summary>
    [Collection(nameof(TimerManageTests))]
    public class TimerManageTests : IDisposable
    {
        /// <summary>
        /// The real generator is captured once in the static constructor before any test replaces
        /// it; Dispose restores it, and the last test uses it directly.
        /// </summary>
        private static readonly Func<string, DoTimer> realTimer;
        private readonly List<TimerAlarmEventArgs> alarms = new();
        /// <summary>
        /// One hour ahead, so every reminder built from it is in the future.
        /// </summary>
        private readonly DateTime t0 = DateTime.Now.AddHours(1);

        /// <summary>最初のテストで差し替える前に、本来の生成関数を取っておく</summary>
        static TimerManageTests()
        {
            var generate = typeof(TimerManage).GetProperty("DoTimerGenerate", BindingFlags.Static | BindingFlags.NonPublic);
            realTimer = (Func<string, DoTimer>)generate.GetValue(null);
        }

        public TimerManageTests()
        {
            // State is cleared before the generator is swapped, in case an earlier test left
            // entries behind.
            Clear();
            TimerManage.DoTimerGenerate = id => new RecordingTimer(id);
            TimerManage.NotifyTimerAlarm += onAlarm;
        }

        public void Dispose()
        {
            TimerManage.NotifyTimerAlarm -= onAlarm;
            // Cancel through TimerManage first, then clear whatever remains.
            TimerManage.CancelAllTimer();
            Clear();
            TimerManage.DoTimerGenerate = realTimer;
        }

        private static void Clear()
        {
            TimerManage.dicQueue.Clear();
            TimerManage.dicSetTime.Clear();
            RecordingTimer.Armed.Clear();
        }

        /// <summary>
        /// The lock is needed because the real timer in the last test raises the event from another
        /// thread.
        /// </summary>
        private void onAlarm(object sender, TimerAlarmEventArgs e) { lock (alarms) alarms.Add(e); }

        private static void Fire(string id) { TimerManage.ReceiveNotify(new TimerAlarmEventArgs(id, false)); }

        /// <summary>"張られている通知 | 待機中の通知"（張られた通知は dicSetTime と一致すること）</summary>
        private static string State()
        {
            var armed = string.Join(",", RecordingTimer.Armed.Keys.OrderBy(k => k));
            Assert.Equal(armed, string.Join(",", TimerManage.dicSetTime.Keys.OrderBy(k => k)));
            return armed + "|" + string.Join(",", TimerManage.dicQueue.Keys.OrderBy(k => k));
        }

        private string Alarmed() { return string.Join(",", alarms.Select(e => e.Id)); }

        [Fact]
        public void Reminders_FireInOrder_EachArmingTheNext()
        {
            // b is 20 s after a, so it is armed; c is 45 s after a, so it waits in the queue.
            TimerManage.SetNotifyTime("a", t0);
            TimerManage.SetNotifyTime("b", t0.AddSeconds(20));
            TimerManage.SetNotifyTime("c", t0.AddSeconds(45));
            Assert.Equal("a,b|c", State());
            Assert.Equal(t0.AddSeconds(20), RecordingTimer.Armed["b"]);

            // After a fires, b is the earliest and c is 25 s after it, so c is armed.
            Fire("a");
            Assert.Equal("b,c|", State());
            Assert.Equal(t0.AddSeconds(45), RecordingTimer.Armed["c"]);
            Fire("b");
            Fire("c");
            Assert.Equal("|", State());
            Assert.Equal("a,b,c", Alarmed());
        }

        /// <summary>
        /// With +30, all three are armed. With +31, b is 31 s past a and is queued. With -31, b
        /// becomes the earliest, and a and c (31 and 41 s later) are moved to the queue.
        /// </summary>
        [Theory]
        [InlineData(30, "a,b,c|")]
        [InlineData(31, "a,c|b")]
        [InlineData(-30, "a,b,c|")]
        [InlineData(-31, "b|a,c")]
        public void SetNotifyTime_ArmsOnlyWithinLimitTimeOfEarliest(int seconds, string expected)
        {
            TimerManage.SetNotifyTime("a", t0);
            TimerManage.SetNotifyTime("c", t0.AddSeconds(10));
            TimerManage.SetNotifyTime("b", t0.AddSeconds(seconds));
            Assert.Equal(expected, State());
        }

        [Fact]
        public void CancelTimer_ArmsNextFromQueue()
        {
            TimerManage.SetNotifyTime("a", t0);
            TimerManage.SetNotifyTime("b", t0.AddHours(1));
            TimerManage.SetNotifyTime("c", t0.AddHours(2));
            // Cancelling the queued c only removes it from the queue; cancelling the armed a then
            // arms b from the queue.
            TimerManage.CancelTimer("c");
            Assert.Equal("a|b", State());
            TimerManage.CancelTimer("a");
            Assert.Equal("b|", State());

            TimerManage.SetNotifyTime("d", t0.AddHours(3));
            // CancelAllTimer empties both the armed set and the queue without raising any alarm.
            TimerManage.CancelAllTimer();
            Assert.Equal("|", State());
            Assert.Empty(alarms);
        }

        [Fact]
        public void CallbackAfterCancel_IsIgnored()
        {
            // 発火したコールバックがロックを待つ間に、その通知がキャンセルされた場合
            TimerManage.SetNotifyTime("a", t0);
            TimerManage.SetNotifyTime("b", t0.AddHours(1));
            TimerManage.CancelTimer("a");

            // A callback for an already cancelled id raises no alarm and changes nothing.
            Fire("a");
            Assert.Equal("b|", State());
            Assert.Empty(alarms);
        }

        [Fact]
        public void FarReminder_ArmsOnlyThe30DayPlaceholder_WhichIsNotReported()
        {
            // A reminder before Today + 41 days is armed directly. One after it stays queued while
            // the "30alarm" placeholder is armed about 30 days from now.
            var limit = DateTime.Today.AddDays(41);
            TimerManage.SetNotifyTime("near", limit.AddMinutes(-1));
            Assert.Equal("near|", State());
            TimerManage.CancelTimer("near");

            TimerManage.SetNotifyTime("far", limit.AddMinutes(1));
            Assert.Equal("30alarm|far", State());
            Assert.InRange(RecordingTimer.Armed["30alarm"], DateTime.Now.AddDays(30).AddMinutes(-1), DateTime.Now.AddDays(30));

            // Firing the placeholder raises no alarm and arms it again, so the state is unchanged.
            Fire("30alarm");
            Assert.Equal("30alarm|far", State());
            Assert.Empty(alarms);
            // Cancelling the only queued reminder also removes the placeholder.
            TimerManage.CancelTimer("far");
            Assert.Equal("|", State());
        }

        [Fact]
        public void NearReminder_ReplacesPlaceholder_WhichReturnsAfterItFires()
        {
            // The nearer reminder a takes the place of the placeholder. After a fires, far is
            // still queued, so the placeholder is armed again.
            TimerManage.SetNotifyTime("far", DateTime.Today.AddDays(60));
            TimerManage.SetNotifyTime("a", t0);
            Assert.Equal("a|far", State());

            Fire("a");
            Assert.Equal("30alarm|far", State());
            Assert.Equal("a", Alarmed());
        }

        [Fact]
        public void RealTimer_PastTime_FiresAtOnceAsPast()
        {
            // With the real generator, a time five minutes in the past fires at once with
            // IsPastTimes set and leaves nothing armed.
            TimerManage.DoTimerGenerate = realTimer;
            TimerManage.SetNotifyTime("p", DateTime.Now.AddMinutes(-5));

            // The test waits up to 10 s for the callback on another thread.
            Assert.True(SpinWait.SpinUntil(() => { lock (alarms) return alarms.Count > 0; }, 10000));
            Assert.Equal("p", alarms.Single().Id);
            Assert.True(alarms.Single().IsPastTimes);
            Assert.Empty(TimerManage.dicSetTime);
        }
    }
}
