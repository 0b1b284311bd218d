using Common;
using Common.EventAggregator.Events;
using Database;
using Database.Update;
using GuiShared;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared.Device.Login;
using static GuiShared.Events;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlDevice.Employees;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Login
{
	/// <summary>
	/// An abstract base for the LogInStateManager classes which manage the state for login processes on a specific device.
	/// Extending classes specify which processes to run (ex. barcode and badge scan requirements), as well as in what
	/// order to run them.
	/// </summary>
	public abstract class AbstractLogInStateManager
	{
		/// <summary>
		/// The time, in seconds, without interaction while presented with login gui before the screen times out
		/// </summary>
		protected const int INACTIVITY_TIMEOUT_SECS = 15;
		
		protected IDeviceInfo mInfo;

		// the hardware root for this machine
		private readonly IMainHwInterface mHw;
		/// <summary>
		/// Set on each StartLogIn, so starting a new login replaces the callback of one that is
		/// still in progress.
		/// </summary>
		private Func<LogInCompleteData, bool> mCallback;

		// ordered list of login processes to really kick off this internal state machine
		private readonly List<Action> mLogInProcessList;
		// tracks which logIn step we are currently in
		private int mLogInProcessListIndex;

		// results of login
		protected LogInCompleteData mLogInData;
		// whether there's been any hw errors on this machine
		private bool mHwHasError;


		/// <summary>
		/// Subclasses should implement the Login logic in the order defined
		/// </summary>
		protected AbstractLogInStateManager(IDeviceInfo info, IMainHwInterface hw)
		{
			mInfo = info;
			mHw = hw;
			// if this machine already has error, don't call to login next time
			mHwHasError = !hw.SupportsLogin;
			// Reset login process
			mLogInProcessListIndex = 0;

			// order here determines order login logic operates
			mLogInProcessList = new List<Action>
			{
				IssuedToolLockOutCheck,				// make sure employee doesn't have any tools that are overdue/due-now/inactive
				BiometricCheck,
				BannerCheck,						// show user any messages needed for banner before doing anything else
				WorkLocationCheck,					// have the user select their work location
				HwLogIn,							// login to the hw
			};
		}

		/// <summary>
		/// Starts standard login info based off of entered employee; callback is invoked once login completes
		/// </summary>
		/// <param name="pendingEmployee">Employee that is attempting login</param>
		public void StartLogIn(WcfEmployee pendingEmployee, Action<LogInCompleteData> callback)
		{
			StartLogIn(new LogInCompleteData { Employee = pendingEmployee }, 0, callback);
		}

		/// <summary>
		/// Starts standard login info based off of entered employee; has callback option to prevent device closure
		/// </summary>
		/// <param name="pendingEmployee">Employee that is attempting login</param>
		/// <param name="callback">Perform a check on the login info before exiting the UI; Return false to prevent UI exit</param>
		public void StartLogIn(WcfEmployee pendingEmployee, Func<LogInCompleteData, bool> callback)
		{
			StartLogIn(new LogInCompleteData { Employee = pendingEmployee }, 0, callback);
		}

		/// <summary>
		/// Starts login info based off of loginData..skips straight to the hw login step
		/// Useful for multi-person login processes
		/// </summary>
		/// <param name="loginData">Use custom login data to initialize login process</param>
		public void StartLogIn(LogInCompleteData loginData, Action<LogInCompleteData> callback)
		{
			// Resumes at the hardware step, so the lockout, biometric, banner and work location
			// checks never run for this data; Employee must already be set because StartLogIn
			// reads its language and id.
			StartLogIn(loginData, mLogInProcessList.IndexOf(HwLogIn), callback);
		}

		/// <summary>
		/// Given an index and login complete data, starts the login process
		/// </summary>
		/// <param name="loginStartData">Login data with populated with start/end times</param>
		/// <param name="processStartIndex">Index of the login step to start at</param>
		/// <param name="callback">Action to be performed after login process</param>
		protected void StartLogIn(LogInCompleteData loginStartData, int processStartIndex, Action<LogInCompleteData> callback)
		{
			// Wraps the Action so it always allows the UI to exit; a null callback is allowed and
			// is skipped.
			StartLogIn(loginStartData, processStartIndex, (x) =>
			{
				callback?.Invoke(x);
				return true;
			});
		}

		/// <summary>
		/// Given an index and login complete data, starts the login process
		/// </summary>
		/// <param name="loginStartData">Login data with populated with start/end times</param>
		/// <param name="processStartIndex">Index of the login step to start at</param>
		/// <param name="callback">Perform a check on the login info before exiting the UI; Return false to prevent UI exit</param>
		protected void StartLogIn(LogInCompleteData loginStartData, int processStartIndex, Func<LogInCompleteData, bool> callback)
		{
			mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(true, nameof(AbstractLogInStateManager), nameof(AbstractLogInStateManager), null));
			mInfo.SetSelectedLanguage(loginStartData.Employee.Language);

			// Any start index is allowed; an index at or past the list count finishes at once with
			// Success without running a step.
			mLogInProcessListIndex = processStartIndex;
			mCallback = callback;

			mLogInData = loginStartData;
			using (var con = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				con.Open();
				// Permissions are loaded before the first step runs, so every check sees the
				// permissions of this employee at this device's location.
				mLoginPermissions = new ProfileDb(con, false).GetEmployeeCombinedPermissions(mLogInData.Employee.Id, mInfo.DeviceLocation.Id);
			}

			// Passing Success runs the step at the chosen start index; each step then continues
			// the chain by calling AdvanceLogInProcess again, from its own callback when it waits
			// on the user or the hardware.
			AdvanceLogInProcess(ConditionCodes.Success);
		}


		// combined permissions of the employee logging in, at this device's location
		protected bool[] mLoginPermissions;

		/// <summary>
		/// Transition the in-progress login to the next step and executes it
		/// If there is progress left, move to next login step. Otherwise, call callback with GuiStateChange
		/// </summary>
		/// <param name="currentResult">result of the current login step</param>
		protected void AdvanceLogInProcess(ConditionCodes currentResult = ConditionCodes.Success)
		{
			if (currentResult == ConditionCodes.Success)
			{
				if (mLogInProcessListIndex < mLogInProcessList.Count)
				{
					// The index is advanced before Invoke, because the step may call back into
					// this method right away and must not run itself a second time.
					mLogInProcessList[mLogInProcessListIndex++].Invoke();
					return;
				}
			}
			else
			{
				Log.Write($"Non-success login result: {currentResult}");
			}

			// Reached on any failure or once every step has passed; the index returns to 0 so the
			// next StartLogIn begins from a clean state.
			mLogInData.Result = currentResult;
			mLogInProcessListIndex = 0;
			// Closes the scan routing that was opened at the start of StartLogIn.
			mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Publish(new LogInScanRouteRequest(false, nameof(AbstractLogInStateManager), nameof(AbstractLogInStateManager), null));

			// Perform whatever the custom logic the caller provides
			if ((mCallback?.Invoke(mLogInData) ?? true) && (currentResult != ConditionCodes.Success && currentResult != ConditionCodes.HardwareNotAvailable))
			{
				//If an error occurs, play the error sound
				mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ErrorTone));
				// The error tone and language reset happen only when the callback allows the exit
				// and the result is neither Success nor HardwareNotAvailable; a callback returning
				// false suppresses both.
				mInfo.SetSelectedLanguage(null);
			}
		}

		/// <summary>
		/// Gets a specific banner from either the db or manually constructed for specific
		/// conditions. Will pop up the banner if the text is not null and will require the
		/// user to acknowledge it to continue login process.
		/// </summary>
		private void BannerCheck()
		{
			var (text, fontSize) = GetBannerText();

			if (!string.IsNullOrWhiteSpace(text))
			{
				Log.Write("Presenting banner to user");
				// The overlay is shown with the same inactivity timeout as the rest of login, and
				// uses a 28 point font when no font size is given.
				new DialogOverlayVM(text, mInfo, OnBannerResponse,
					GUIStrings.Accept, GUIStrings.Logout, INACTIVITY_TIMEOUT_SECS, messageFontSize: fontSize ?? 28d
				).Launch();
			}
			else
			{
				AdvanceLogInProcess(ConditionCodes.Success);
			}
		}

		/// <summary>
		/// Callback from Banner prompt. Continues on with login process or cancels login process.
		/// </summary>
		/// <param name="response">true: banner was displayed and user acknowledged; false: user was prompted and did not agree to the terms</param>
		private void OnBannerResponse(bool response)
		{
			if (response)
			{
				Log.Write("Banner acknowledged");
				AdvanceLogInProcess(ConditionCodes.Success);
			}
			else
			{
				Log.Write("Banner NOT acknowledged, cancelling login");
				AdvanceLogInProcess(ConditionCodes.ProcessCancelled);
			}
		}

		/// <summary>
		/// Pass the employee to the hw to let it login and get permissions and such.
		/// </summary>
		private void HwLogIn()
		{
			mHw.LogIn(OnHwLogInResponse);
		}

		/// <summary>
		/// Examines the result of the hw login to decide if its ok or if there's a fatal error and
		/// we should continue and not use the hw for the rest of the session.
		/// </summary>
		/// <param name="result">result of login</param>
		private void OnHwLogInResponse(ConditionCodes result)
		{
			if (result == ConditionCodes.HardwareNotAvailable)
			{
				// Logging in without hardware access does not block login: the session goes on without the
				// hardware and is reported as Success with HardwareBypassed set.
				mLogInData.HardwareBypassed = true;
				AdvanceLogInProcess(ConditionCodes.Success);
			}
			else
			{
				AdvanceLogInProcess(result);
			}
		}

		/// <summary>
		/// Subclasses should implement the following 4 functions to control login process, results may also be used to set variables, etc.
		/// </summary>
		protected abstract void IssuedToolLockOutCheck();

		protected abstract void BiometricCheck();

		// returns banner text, along with an optional font size (if null, a default font size is used)
		protected abstract (string, double?) GetBannerText();

		protected abstract void WorkLocationCheck();
	}
}
