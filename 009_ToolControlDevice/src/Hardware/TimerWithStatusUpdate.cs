/*
 * Runs a countdown that reports progress text on each tick and calls an expiry action at the end,
 * both on background tasks. StartTimer replaces any running timer. ExpireCallback disposes the
 * timer and fires the expiry action only while a timer is still held, so Dispose beforehand
 * suppresses it.
 */
namespace ToolControlDevice.Hardware
{
	using System;
	using ToolControlSystem;
	using GuiShared.ViewModels;
	using Common;
	using Common.Timers;
	using ToolControlGUI;

	public class TimerWithStatusUpdate : IDisposable
	{
		private ProgressTimer mTimer;
		private string mMessageBase;
		private Action<string> mTickCallback;
		private Action mExpireCallback;

		public void Dispose ()
		{
			if (this.mTimer != null)
			{
				this.mTimer?.Dispose();
				this.mTimer = null;
			}
		}

		public void StartTimer (int numSeconds, string message, Action<string> onTickCallback, Action onExpiredCallback)
		{
			// Zero or negative durations are rejected before any state changes.
			if (numSeconds <= 0)
			{
				throw new ArgumentException("NumSeconds must be postive value");
			}
			this.mMessageBase = message;
			this.mTickCallback = onTickCallback;
			this.mExpireCallback = onExpiredCallback;

			if (this.mTimer != null)
			{
				this.mTimer?.Dispose();
				this.mTimer = null;
			}
			this.mTimer = new ProgressTimer(
				() =>
				{
					ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(this.ExpireCallback);
				},
				numSeconds,
				(numSecondsLeft) =>
				{
					ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(
						() =>
						{
							// For message "Waiting" with 5 seconds left, the text is "Waiting : (
							// 5 )".
							this.mTickCallback?.Invoke($"{mMessageBase} : ( {numSecondsLeft} )");
						});
				});
			this.mTimer.Start();
		}

		public void StopTimer ()
		{
			// Stops without disposing; the timer is kept until the next StartTimer, Dispose or
			// expiry.
			this.mTimer?.Stop();
		}

		private void ExpireCallback ()
		{
			if (this.mTimer != null)
			{
				this.mTimer?.Dispose();
				this.mTimer = null;

				this.mExpireCallback?.Invoke();
			}
		}
	}
}
