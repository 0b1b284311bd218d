/*
 * Admin-mode sign-in that reuses the badge of the employee already logged in on the device. It
 * authenticates that badge against the service again, then passes the employee back through the
 * callback, or passes null when nobody is logged in or the service call gives no result.
 */
using System;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
	public class BadgeScanAdminModeAccess : AbstractAdminModeAccess
	{
		public BadgeScanAdminModeAccess(IDeviceInfoBase deviceInfoBase, Action<Action> launchCallback, bool autoLogoutOverride = false, string noServiceConnectionMessageOverride = null) : base(deviceInfoBase, launchCallback, autoLogoutOverride, noServiceConnectionMessageOverride)
		{
		}

		protected override void PerformServiceLogIn(Action<WcfEmployee> logInResultCallback)
		{
			if (mDeviceInfoBase.IsEmployeeLoggedIn)
			{
				LogInWithBadgeData(logInResultCallback, mDeviceInfoBase.CurrentEmployee);
			}
			else
			{
				logInResultCallback(null);
			}
		}

		private void LogInWithBadgeData(Action<WcfEmployee> callback, WcfEmployee employee)
		{
			// The service LogIn runs inside both the service wrapper and the exception display
			// handler. Only whether the result is null is used; the returned value itself is
			// discarded.
			var info = ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.UNKNOWN_M_P, mDeviceInfoBase, () => mDeviceInfoBase.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.UNKNOWN_M_P, () =>
					mDeviceInfoBase.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, employee.Badge, null)));
			if (info != null)
			{
				callback?.Invoke(employee);
			}
			else
			{
				callback?.Invoke(null);
			}
		}
	}
}
