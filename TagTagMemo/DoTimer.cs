/*
 * Schedules one alarm per id on a System.Threading.Timer and raises NotifyTimerAlarm from a
 * thread-pool thread when it fires. SetTimer must run before RemoveNotifyTime, which stops and
 * disposes that timer.
 */
using System;

namespace TagTagMemo
{
	internal class DoTimer
	{
		private System.Threading.Timer timer;

		private string id;

		private bool isPastTimes;

		public event EventHandler<TimerAlarmEventArgs> NotifyTimerAlarm;

		internal DoTimer(string id)
		{
			this.id = id;
		}

		internal virtual void SetTimer(DateTime notifyTime)
		{
			TimeSpan dueTime;

			if (notifyTime > DateTime.Now)
			{
				dueTime = notifyTime.Subtract(DateTime.Now);
			}
			else
			{
				// A time at or before now fires at once and is flagged as past.
				dueTime = TimeSpan.Zero;

				isPastTimes = true;
			}

			// A zero period makes the callback fire once, with no repeat.
			TimeSpan period = TimeSpan.Zero;
			System.Threading.TimerCallback timerDelegate = new System.Threading.TimerCallback(checkTime);

			timer = new System.Threading.Timer(timerDelegate, null, dueTime, period);
		}

		internal virtual void RemoveNotifyTime()
		{
			timer.Change(System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
			timer.Dispose();
		}

		private void checkTime(object stateInfo)
		{
			onNotifyTimerAlarm(new TimerAlarmEventArgs(id, isPastTimes));
		}

		private void onNotifyTimerAlarm(TimerAlarmEventArgs e)
		{
			// A local copy keeps an unsubscribe between the null check and the call from invoking
			// null.
			EventHandler<TimerAlarmEventArgs> handler = NotifyTimerAlarm;
			if (handler != null)
			{
				handler(this, e);
			}
		}
	}
}
