using System;
using System.Data.Common;
using ToolControlSystem.Enums;
using Database.Update;
using GuiShared.GuiUpdaters;
using Database;
using Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using System.Threading;
using GuiShared.ViewModels;
using GuiShared.Device;
using static GuiShared.Events;

namespace GuiShared
{
    /// <summary>
    /// Runs one shutdown request: hardware layer first, then event logging, mode-specific warnings,
    /// device shutdown and finally the OS-level action.
    /// </summary>
    public abstract class AbstractShutdownHandler : IShutdownHandler
    {
        private const int EMPLOYEE_NOT_LOGGED_IN = -1;

        protected IDeviceInfoBase mDeviceInfo;
        /// <summary>
        /// Guards mIsCancellable, which is changed by Shutdown, CancelShutdown and the hardware
        /// callback on different threads.
        /// </summary>
        private readonly object mLockObject = new object();

        private readonly ShutdownRequestInfo mShutdownInfo;
        private readonly GuiTypes mGuiType;
        private readonly int? mEmployeeId;
        private readonly bool mIsSimulator;

        private bool mIsCancellable;

        private readonly IStateManagerBase mHardwareLayer;
        private Action mPlatformDependentShutdownAction;

        protected AbstractShutdownHandler(IDeviceInfoBase deviceInfo, ShutdownRequestInfo shutdownInfo, IStateManagerBase hardwareLayer, Action platformDependentShutdown)
        {
            this.mDeviceInfo = deviceInfo;
            this.mShutdownInfo = shutdownInfo;
            this.mGuiType = deviceInfo.GuiType;
            this.mHardwareLayer = hardwareLayer;
            // With no hardware layer the handler behaves as real hardware, not a simulator.
            this.mIsSimulator = hardwareLayer?.IsSimulatedHardware ?? false;
            this.mEmployeeId = deviceInfo.CurrentEmployee?.Id;
            this.mPlatformDependentShutdownAction = platformDependentShutdown;
            // The not-logged-in marker becomes null so the shutdown event is not tied to a fake
            // employee.
            if (mEmployeeId == EMPLOYEE_NOT_LOGGED_IN)
            {
                this.mEmployeeId = null;
            }
        }

        public void Shutdown()
        {
            Log.Write(mShutdownInfo.LogInfo());

            var clearHardwarePower = mShutdownInfo.ShutdownMode.RemoveHardwarePowerAfterShutdown();
            // Keeps power on while debugging so the development machine is not cut off.
            if (clearHardwarePower && System.Diagnostics.Debugger.IsAttached)
            {
                clearHardwarePower = false;
                Log.Write("Would have told hardware to pull power, but bypassing it since debugger is attached");
            }

            if (mHardwareLayer != null)
            {
                lock (mLockObject)
                {
                    // Set before the hardware call so a cancel that arrives while the hardware
                    // waits can still reach it; the callback clears it.
                    mIsCancellable = true;
                }

                //Note: asynchronous call to hardware layer. This will block until the hardware layer is able to call the callback. 
                //in some cases, the hardware layer needs to wait for a user session to close. 
                mHardwareLayer.Shutdown(clearHardwarePower, mShutdownInfo.ShutdownMode.ImmediatelyEndUserSession(), mShutdownInfo.ShutdownMode.IsEmergencyShutdownWithNoLogout(), mShutdownInfo.DoNotWaitForLogout, OnHardwareLayerReadyForShutdown);
            }
            else
            {
                Log.Write("null HardwareLayer, proceeding to shutdown");
                // Without a hardware layer the callback runs straight away on this thread and
                // nothing can be cancelled.
                OnHardwareLayerReadyForShutdown(false);
            }
        }

        public bool CancelShutdown(ShutdownRequestInfo overrideInfo)
        {
            if (OverrideRequestShouldCancelActiveRequest(overrideInfo))
            {
                lock (mLockObject)
                {
                    if (mIsCancellable)
                    {
                        // Only reached while the hardware layer holds a pending shutdown, so
                        // mHardwareLayer is not null here.
                        return mHardwareLayer.CancelShutdown();
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Used for cancelling a "gentle" shutdown request (reboot, restart, stop)
        /// </summary>
        /// <param name="overrideInfo">The shutdown mode that will cancel the current request</param>
        /// <returns>Whether or not to override</returns>
        protected virtual bool OverrideRequestShouldCancelActiveRequest(ShutdownRequestInfo overrideInfo)
        {
            bool shouldOverride = false;

            // Only these two override modes can cancel; any other incoming mode never overrides.
            if (overrideInfo.ShutdownMode == ShutdownTypes.BatteryShutdownCancel)
            {
                //Forced Shutdown overrides Shutdown only. It should never override anything else
                if (mShutdownInfo.ShutdownMode == ShutdownTypes.BatteryLow)
                {
                    shouldOverride = true;
                }
            }
            else if (overrideInfo.ShutdownMode == ShutdownTypes.BatteryCritical)
            {
                //A forced shutdown overrides everything that isn't itself a forced shutdown
                if (mShutdownInfo.ShutdownMode != ShutdownTypes.BatteryCritical)
                {
                    shouldOverride = true;
                }
            }
            Log.Write(string.Format("{0} request {1} existing {2} request", overrideInfo.ShutdownMode, shouldOverride ? "overrides" : "does not override", mShutdownInfo.ShutdownMode));
            return shouldOverride;
        }

        protected virtual void ClearServiceConnectionValues()
        {
            using (var dbCon = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                dbCon.Open();
                // -1 is passed as the argument to the clear call.
                new DeviceParametersDb(dbCon).ServiceConnectionParametersClear(-1);
            }
        }

        /// <summary>
        /// Callback method for the hardware layer to call once it is ready for an OS shutdown
        /// </summary>
        private void OnHardwareLayerReadyForShutdown(bool result)
        {
            lock (mLockObject)
            {
                // Once the hardware layer has answered, the shutdown can no longer be cancelled.
                mIsCancellable = false;
            }
            Log.Write(string.Format("Hardware result: {0}", result));

            // Failing to record the event must not stop the shutdown, so errors are logged and the
            // sequence goes on.
            try
            {
                //use the local update to log the event log
                var shutdownEvent = mShutdownInfo.ShutdownMode.GetEventLog(mDeviceInfo.EventInfo, mEmployeeId);
                if (shutdownEvent != null)
                {
                    mDeviceInfo.SaveEventLogToDatabase(shutdownEvent);
                }
            }
            catch (Exception e)
            {
                Log.Write(Log.Type.Error, "Could not create shutdown event");
                Log.Write(e);
                //continue on
            }

            // Clearing connection values is best effort; the warning and restart still happen if
            // the database call throws.
            if (mShutdownInfo.ShutdownMode == ShutdownTypes.DeactivatedFromService)
            {
                Log.Write("Clearing service connection information due to requested deactivation.");
                try
                {
                    ClearServiceConnectionValues();
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }

                new MessageOverlayVM(GUIStrings.SystemDeactivatedWarning + " " + GUIStrings.SystemRestartWarning, mDeviceInfo).Launch();
                //Wait an allotted amount of time to ensure that the service connection
                //parameters have been written to file in case the part of shutdown
                //that writes the file needs to first write the file another time.
                //2s was a little short during my first test, so 3 was used.
                Thread.Sleep(3000); 
            }

            if (mShutdownInfo.ShutdownMode == ShutdownTypes.SoftwareUpdate)
            {
                //the software update triggers a restart after swapping out the software, and cleaning old versions.
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ManufacturingUpgradeInProgress));
                new MessageOverlayVM(GUIStrings.SoftwareUpdateWarning + " " + GUIStrings.SystemRestartWarning, mDeviceInfo).Launch();
                Thread.Sleep(3000); //3 seconds (again, this was 2s and didn't sound enough)
            }
            // Each warning block below plays a sound and shows a message, then waits 3 s so the
            // user can notice before the device shuts down.
            if (mShutdownInfo.ShutdownMode == ShutdownTypes.BatteryLow || mShutdownInfo.ShutdownMode == ShutdownTypes.BatteryCritical)
            {
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolCribPowerOff));
                new MessageOverlayVM(GUIStrings.SystemShutdownWarning ?? "", mDeviceInfo).Launch();
                Thread.Sleep(3000);
            }
            if(mShutdownInfo.ShutdownMode == ShutdownTypes.RestartOS)
            {
                mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ManufacturingSystemRestart));
                new MessageOverlayVM(GUIStrings.SystemRestartWarning, mDeviceInfo).Launch();
                Thread.Sleep(3000);
            }

            //send the GUI/service shutdown notice. Locally mark "software closing"
            using (var manualEvent = new ManualResetEvent(false))
            {
                ErrorHandlerFactory.BackgroundTaskWithErrorCallback(
                    ConditionLocations.ApplicationShutdownError,
                    (error) =>
                    {
                        Log.Write(Log.Type.Error, error.ToString());
                        try
                        {
                            manualEvent.Set();
                        } catch { } //may have timed out by then, no problem if that's the case
                    },
                    () =>
                    {
                        mDeviceInfo.Shutdown();
                        //Any errors non-fatal, so let the shutdown continue
                        try
                        {
                            manualEvent.Set();
                        }
                        catch { }
                    }
                );

                // A timeout does not stop the sequence; the OS-level action still runs so the
                // cabinet cannot hang mid-shutdown.
                if (!manualEvent.WaitOne(30000))
                {
                    Log.Write(Log.Type.Warning, "Timed out waiting for device shutdown to complete. Moving on to application shutdown action.");
                }
            }
            //perform the windows/linux os level shutdown
            //this could be an immediate shutdown/abort of the program or a command to start a new windows application (such as restarting the linux daemon)
            ExecuteShutdownAction();
        }

        /// <summary>
        /// Perform the OS, linux service, or start a new program on the current OS or linux system now that the daemon (service) and gui have been shutdown
        /// (a few shut down needs to happen before the xamarin gui shuts down).
        /// </summary>
        private void ExecuteShutdownAction()
        {
            // When debugging or simulating, the OS action is skipped but the platform action still
            // runs so the application itself exits.
            if (System.Diagnostics.Debugger.IsAttached && mShutdownInfo.ShutdownMode.BypassShutdownActionWhenDebuggerAttached() || (mIsSimulator && mShutdownInfo.ShutdownMode.BypassShutdownActionWhenSimulator()))
            {
                Log.Write(Log.Type.Warning, $"Not executing shutdown action for {mShutdownInfo.ShutdownMode} since debugger is attached or simulator is running");
                mPlatformDependentShutdownAction?.Invoke();
                return;
            }

            // Throws PlatformNotSupportedException on anything but Windows or Linux; the catch
            // below logs it and the platform action still runs.
            void ShutdownOS(bool restart)
            {
                if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Windows))
                {
                    //On Windows, use the shutdown command
                    //https://docs.microsoft.com/en-us/windows-server/administration/windows-commands/shutdown
                    if (restart)
                    {
                        //shutdown with reboot option, /t time in seconds.
                        System.Diagnostics.Process.Start(@"C:\Windows\system32\shutdown", "/r /t 0"); 
                    }
                    else
                    {
                        //shutdown
                        System.Diagnostics.Process.Start(@"C:\Windows\system32\shutdown", "/s /t 0"); 
                    }
                }
                else if (System.Runtime.InteropServices.RuntimeInformation.IsOSPlatform(System.Runtime.InteropServices.OSPlatform.Linux))
                {
                    //On Linux, use shutdown with RHEL as a resource to "standardize on"
                    //https://access.redhat.com/documentation/en-us/red_hat_enterprise_linux/7/html/system_administrators_guide/sect-shutting_down
                    if (restart)
                    {
                        //reboot - restart the system
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sudo","reboot"));
                    }
                    else
                    {
                        //shutdown -h now - halt the system immediately
                        System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo("sudo","shutdown -h now"));
                    }
                }
                else
                {
                    throw new PlatformNotSupportedException(); //only Windows and Linux have shut down supported
                }
            }

            try
            {
                
                switch (mShutdownInfo.ShutdownMode)
                {
                    case ShutdownTypes.ShutdownOS:
                    case ShutdownTypes.BatteryLow:
                    case ShutdownTypes.BatteryCritical:
                    case ShutdownTypes.HardwareFailShutdown:
                        //immediate OS shutdown
                        ShutdownOS(false);
                        break;

                    case ShutdownTypes.SoftwareUpdate:
                        //the software update triggers a restart after swapping out the software, and cleaning old versions.
                        Log.Write("Updating software to " + mShutdownInfo.SoftwareUpdateVersion);
                        // The second argument is true only on real hardware whose GUI type
                        // controls the OS.
                        SoftwareUpdater.Launch(mShutdownInfo.SoftwareUpdateFileType.Value, mGuiType.DoesGuiTypeSoftwareControlOS() && !mIsSimulator); //SoftwareUpdater handles which shutdown file to install, and to restart afterwards
                        break;

                    case ShutdownTypes.ScheduledReboot:
                    case ShutdownTypes.DeactivatedFromService:
                        //restart OS system, only when this GUI type controls the OS
                        if (mGuiType.DoesGuiTypeSoftwareControlOS())
                        {
                            ShutdownOS(true);
                        }
                        break;

                    case ShutdownTypes.ErrorRecovery:
                    case ShutdownTypes.RestartOS:
                        //restart OS system - immediately
                        ShutdownOS(true);
                        break;

                    // Returns before the platform action: the requester's callback finishes
                    // stopping the service on a background task.
                    case ShutdownTypes.WindowsSessionEnding:
                    case ShutdownTypes.Reinitialize:
                        //Let the requester finish stopping the service through its callback
                        BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() =>
                        {
                            mShutdownInfo.ShutdownCompleteCallback?.Invoke();
                        });
                        return;

                    case ShutdownTypes.HardAppClose:
                        //nothing to do at the OS level
                        break;

                    // An unhandled mode throws here and is caught and logged below, so the
                    // platform action still runs.
                    default:
                        throw new NotSupportedException(string.Format("Shutdown mode {0} not implemented", mShutdownInfo.ShutdownMode));
                }
            }
            catch (Exception e)
            {
                //log exception
                Log.Write(e);
                // Flushed straight away because the process may end right after this.
                Log.Flush(); //write log immediately
            }

            //finish the shut down by quitting some parent processes that need an alternate signal to come to a quick stop(such as xamarin and wpf)
            //this will signal to the top layer (wpf programs)(such as the service in this solution) to shut down immediately following the remaining rolling close of other layers
            //(Note: in linux, the lower layer (xamarin) requires a signal from the higher stack (WPF within the service) to that it can quit)
            mPlatformDependentShutdownAction?.Invoke();
        }
    }
}
