using Common;
using GuiShared.Device.Login;
using GuiShared.ViewModels;
using System;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace GuiShared.Device
{
    /// <summary>
    /// provides support to get a user through a login and possibly a pin,
    /// which allows our system to log the user into the server as well
    /// as the local device, enabling admin access
    /// </summary>
    public abstract class AbstractAdminModeAccess
    {
        private readonly string mNoServiceConnectionMessageOverride;
        protected readonly IDeviceInfoBase mDeviceInfoBase;
        private readonly Action<Action> mLaunchCallback;
        /// <summary>
        /// Set only once the server returns a user; it decides whether ending access must also log
        /// out of the server.
        /// </summary>
        private bool mServiceLoginSucceeded;
        private readonly bool mAutoLogoutOverride;

        protected AbstractAdminModeAccess(IDeviceInfoBase deviceInfoBase, Action<Action> launchCallback,
            bool autoLogoutOverride = false, string noServiceConnectionMessageOverride = null)
        {
            mDeviceInfoBase = deviceInfoBase;
            mLaunchCallback = launchCallback;
            mAutoLogoutOverride = autoLogoutOverride;
            mNoServiceConnectionMessageOverride = noServiceConnectionMessageOverride;
        }

        /// <summary>
        /// called to initiate the login sequence to access local
        /// device controls which require admin access, we perform
        /// the service login first, which will require one or more
        /// below levels of authentication.  if that succeeds, we
        /// launch the provided callback, and perform the same login
        /// locally so that admin privileges become available to
        /// control that software as well
        /// </summary>
        public void Start()
        {
            // Without a service connection no server login can happen, so an error overlay is
            // shown and nothing else starts.
            if (mDeviceInfoBase.ServiceInterface == null)
            {
                new ErrorMessageOverlayVM(
                    new ConditionInfo(ConditionCodes.NoServiceConnectionAvailable,
                        ConditionLocations.AbstractAdminModeAccess_Start), mDeviceInfoBase, null,
                    mNoServiceConnectionMessageOverride ??
                    GUIStrings.ServiceConnectionRequired).Launch();
                return;
            }

            // Routes login scans to a handler that ignores them, so scans are not processed while
            // the login runs.
            mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().
                Publish(new LogInScanRouteRequest(true, nameof(AbstractAdminModeAccess), "admin mode access", OnUserScanDataEvent));

            // The server login comes first; local admin mode is granted only after it returns a
            // user.
            PerformServiceLogIn(OnUserLogInResults);
        }

        /// <summary>
        /// Implementations must call the callback with the logged-in user, or null when the login
        /// did not succeed.
        /// </summary>
        protected abstract void PerformServiceLogIn(Action<WcfEmployee> logInResultCallback);
        #region event handling

        /// <summary>
        /// we do not want user scans processed during the login process
        /// </summary>
        private void OnUserScanDataEvent(UserScanData scanData)
        {
        }

        /// <summary>
        /// called when we know we have a successful server log in, so
        /// our GUI can also become authenticated as the user first,
        /// then to the admin level, indirectly logging into the
        /// local GUI as well
        /// </summary>
        private void OnUserLogInResults(WcfEmployee user)
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractAdminModeAccess_OnUserLogInResults,
                mDeviceInfoBase,
                () =>
                {
                    // A null user means the server login failed or was cancelled, so access ends
                    // at once without granting admin mode.
                    if (user != null)
                    {
                        mServiceLoginSucceeded = true;
                        // Admin mode is granted before launching, so the launched overlay opens
                        // with admin access already available.
                        mDeviceInfoBase.HardwareLayerBase.SetSpecialAdminMode(user, true, false, mAutoLogoutOverride);
                        // The launched overlay receives OnAccessEnded and must call it when it
                        // closes so both logins end.
                        mLaunchCallback(OnAccessEnded);
                    }
                    else
                    {
                        OnAccessEnded();
                    }
                }, OnAccessEnded);
        }

        /// <summary>
        /// called when either the login PIN screen is closed without logging out the server,
        /// or in all cases when an overlay launched as the result of a completed login closes,
        /// in which case we must cancel the server login
        /// </summary>
        private void OnAccessEnded()
        {
            ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(ConditionLocations.AbstractAdminModeAccess_OnAccessEnded,
                mDeviceInfoBase,
                () =>
                {
                    // Releases the scan route taken in Start so scans are processed normally
                    // again.
                    mDeviceInfoBase.EventManager.GetEvent<Events.LogInScanRouteRequestEvent>().
                        Publish(new LogInScanRouteRequest(false, nameof(AbstractAdminModeAccess), "admin mode access",
                            OnUserScanDataEvent));

                    // when admin access ends locally, admin access must end remotely as well
                    mDeviceInfoBase.HardwareLayerBase.SetSpecialAdminMode(null, false, false, false);

                    // The server logout is skipped when no server login succeeded, as when the
                    // login was cancelled.
                    if (mServiceLoginSucceeded)
                    {
                        BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                            mDeviceInfoBase.ServiceInterface.AdminLogOut());
                    }
                });

        }
        #endregion
    }
}
