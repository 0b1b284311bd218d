/*
 * Simulates the drop chute door. Each open or close request waits five seconds on a background
 * task, then reports Success at DropChuteController_931. It reports HardwareCommandFailed instead
 * when ErrorOnOpen or ErrorOnClose is set for that request. Requests are never rejected as busy;
 * the static lock makes them finish one after another instead.
 */
#region

using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

#endregion

namespace ToolControlDevice.Hardware.LockerHub.DropChute
{
	public class DropChuteDoorControllerMock : IDropChuteDoors
	{
		/// <summary>
		/// Static, so all instances share it. Example: two requests issued together report after
		/// about 5 and about 10 seconds.
		/// </summary>
		private static readonly object mLockObject = new object();
		public bool ErrorOnOpen { get; set; }

		public bool ErrorOnClose { get; set; }

		public void OpenChute(System.Action<ConditionInfo> finishedCallback)
		{
			ExecuteDummyCommand(finishedCallback, ErrorOnOpen);
		}

		public void CloseChute(System.Action<ConditionInfo> finishedCallback)
		{
			ExecuteDummyCommand(finishedCallback, ErrorOnClose);
		}

		/// <summary>
		/// The error flag is captured when the request is made, so changing ErrorOnOpen or
		/// ErrorOnClose afterwards does not affect a request already waiting.
		/// </summary>
		private void ExecuteDummyCommand(System.Action<ConditionInfo> finishedCallback, bool reportError = false)
		{
			BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
			                                                            {
				                                                            lock (mLockObject)
				                                                            {
					                                                            System.Threading.Thread.Sleep(5 * 1000);
					                                                            finishedCallback?.Invoke(new ConditionInfo(reportError
						                                                                                                       ? ConditionCodes
							                                                                                                       .HardwareCommandFailed
						                                                                                                       : ConditionCodes
							                                                                                                       .Success,
					                                                                                                       ConditionLocations
						                                                                                                       .DropChuteController_931));
				                                                            }
			                                                            });
		}

		public void Dispose()
		{
		}
	}
}
