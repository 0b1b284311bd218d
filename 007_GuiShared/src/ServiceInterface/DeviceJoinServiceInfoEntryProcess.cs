/*
 * Walks the user through a chain of on-screen prompts that fill in one JoinServiceInfo. The steps
 * are credential type, then badge or user name and hashed password, then connection layer, host,
 * port, optional custom HTTPS paths, and a possible time-server check. Each prompt is launched
 * with a handler that writes its answer into the shared mJoinServiceInfo and launches the next
 * prompt, so control moves from handler to handler rather than returning to the caller. Success,
 * cancellation and errors are reported through Finish. Finish passes the filled-in info or null,
 * plus a ConditionInfo, to the callback given to Start. Subclasses can replace the password prompt
 * and turn on time sync through the virtual members.
 */
using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using Common;

namespace GuiShared.ServiceInterface
{
    public class DeviceJoinServiceInfoEntryProcess
    {
        /// <summary>
        /// Set by Start and cleared by Finish. A non-null value means a run is in progress, which
        /// is how Start detects a second call.
        /// </summary>
        private Action<JoinServiceInfo, ConditionInfo> mCallback;

        private readonly IDisplayManagerBase mInfo;
        /// <summary>
        /// Edited in place by every step. Prompts are pre-filled from its current values, and on
        /// success the same object is handed to the callback.
        /// </summary>
        private readonly JoinServiceInfo mJoinServiceInfo;
        /// <summary>
        /// When false, the TCP button is left out of the layer dialog, so only the two HTTPS
        /// choices remain.
        /// </summary>
        private readonly bool mSupportsTcpLayerConnection;
        /// <summary>
        /// Only the advanced HTTPS button sets this. While it is false, both path prompts are
        /// skipped and both paths are set to null.
        /// </summary>
        private bool mHttpsAdvancedMode;

        public DeviceJoinServiceInfoEntryProcess(JoinServiceInfo initialValues, IDisplayManagerBase info, bool supportsTcpLayerConnection)
        {
            mInfo = info;
            mSupportsTcpLayerConnection = supportsTcpLayerConnection;
            // A null initialValues is replaced with empty strings, port 59008 and a false flag, so
            // every prompt has an object to read defaults from and write into.
            mJoinServiceInfo = initialValues ?? new JoinServiceInfo(new ServiceConnectionParameters("", 59008, false, "", ""), "");
        }

        public void Start(Action<JoinServiceInfo, ConditionInfo> callback)
        {
            // Thrown only if Start is called again before Finish has cleared mCallback from the
            // current run.
            ConditionInfo uavWasCalledTwice = new ConditionInfo(ConditionCodes.InvalidOperation, ConditionLocations.DeviceJoinServiceInfoEntryProcess9, null);
            if (mCallback != null)
                throw new ToolControlException(uavWasCalledTwice);

            mCallback = callback;
            PromptUserToPickCredentialType();
        }

        private void Finish(JoinServiceInfo results, ConditionInfo reason)
        {
            // A null result is logged as cancelled. This covers user cancellation as well as
            // failures that are reported with a null result.
            Log.Write("Results: " + (results?.LogInfo() ?? "cancelled"));
            mCallback?.Invoke(results, reason);
            // Cleared after the callback runs, so the instance can be started again once this run
            // has reported.
            mCallback = null;
        }

        private void PromptUserToPickCredentialType()
        {
            // In auto DB recovery mode, the recovery notice goes on its own line above the
            // question. The handler treats a true answer as the badge choice.
            DialogOverlayVM diag = new DialogOverlayVM((mJoinServiceInfo.IsAutoDbRecoveryMode ? GUIStrings.DbRecoveryMode + "\n" : string.Empty) + GUIStrings.CredentialTypeSelect, mInfo, OnCredentialTypeResponse, GUIStrings.Badge, GUIStrings.UserName + " / " + GUIStrings.Password);
            diag.Launch();
        }

        private void OnCredentialTypeResponse(bool useBadge)
        {
            // Credentials of the other kind are cleared so only the chosen type is carried
            // forward. The user name path keeps UserNameCredential so it can pre-fill its prompt.
            if (useBadge)
            {
                mJoinServiceInfo.CredentialType = AuthenticationCredentialTypes.Badge;
                mJoinServiceInfo.UserNameCredential = null;
                mJoinServiceInfo.HashedUserLogin = null;
                PromptUserForBadgeScan();
            }
            else
            {
                mJoinServiceInfo.CredentialType = AuthenticationCredentialTypes.UsernamePassword;
                mJoinServiceInfo.BadgeCredential = null;
                PromptUserForUserName();
            }
        }

        private void PromptUserForBadgeScan()
        {
            UserScanRequestVM prompt = new UserScanRequestVM(GUIStrings.ScanBadge, OnUserBadgeResponse, mInfo, 10000, false, null);
            prompt.Launch();
        }

        private void OnUserBadgeResponse(string badge)
        {
            // An empty or whitespace badge ends the whole run with a null result and the
            // UserDataRequestTimeout code.
            if (!string.IsNullOrWhiteSpace(badge))
            {
                mJoinServiceInfo.BadgeCredential = badge;
                PromptUserToPickLayerType();
            }
            else
                Finish(null, new ConditionInfo(ConditionCodes.UserDataRequestTimeout, ConditionLocations.DeviceJoinServiceInfoEntryProcess, null));
        }

        private void PromptUserForUserName()
        {
            // Pre-filled with any user name already held. CannotBeBlankValidator is given to the
            // keyboard to reject blank entries.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(mInfo, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.EnterUserName, mJoinServiceInfo.UserNameCredential, OnUserNameResponse, 55, CannotBeBlankValidator);
            prompt.Launch();
        }

        private bool CannotBeBlankValidator(string value)
        {
            return !string.IsNullOrWhiteSpace(value);
        }

        private void OnUserNameResponse(string userName)
        {
            // Null means the prompt was dismissed. That ends the run with InvalidData instead of
            // going back to the credential choice.
            if (userName != null)
            {
                mJoinServiceInfo.UserNameCredential = userName;
                PromptUserForPassword(OnPasswordResponse, mInfo);
            }
            else
                Finish(null, new ConditionInfo(ConditionCodes.InvalidData, ConditionLocations.DeviceJoinServiceInfoEntryProcess2, null));
        }

        /// <summary>
        /// Virtual so a subclass can collect the password differently. It must still call the
        /// callback with the text, or with null to go back.
        /// </summary>
        protected virtual void PromptUserForPassword(Action<string> callback, IDisplayManagerBase info)
        {
            // Starts empty rather than pre-filled, unlike the other keyboard prompts.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(info, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.PasswordEnter, string.Empty, callback, true, 256);
            prompt.Launch();
        }

        private void OnPasswordResponse(string pass)
        {
            // Dismissing the password prompt returns to the user name prompt, pre-filled with the
            // name just entered, instead of ending the run.
            if (pass != null)
            {
                // Only the salted hash is stored. The plain password is never written into
                // mJoinServiceInfo.
                string result = SaltedHasher.GetHash(pass, "SALT_PLACEHOLDER");
                mJoinServiceInfo.HashedUserLogin = result;
                PromptUserToPickLayerType();
            }
            else
                PromptUserForUserName();
        }

        private void PromptUserToPickLayerType()
        {
            // In auto DB recovery mode with connection parameters that already pass IsValid, the
            // layer, host, port and path prompts are all skipped and the stored values are used as
            // they are.
            if (mJoinServiceInfo.IsAutoDbRecoveryMode && mJoinServiceInfo.ServiceConnectionParams.IsValid())
            {
                Log.Write("Skipping user prompts to pick layer, url, & port (auto db recovery mode)");
                OnServiceInfoAcquired();
                return;
            }

            // Reset so that advanced mode left over from an earlier run on this instance is not
            // reused. Only the advanced button sets it again.
            mHttpsAdvancedMode = false;
            List<ScreenObjectSelectorDisplay> buttons = new List<ScreenObjectSelectorDisplay>();
            if (mSupportsTcpLayerConnection)
                buttons.Add(new ScreenObjectSelectorDisplay(GUIStrings.Tcp + " (" + GUIStrings.Default + ")", () => OnConnectionLayerResponse(true), mInfo));
            buttons.Add(new ScreenObjectSelectorDisplay(GUIStrings.Https + " (" + GUIStrings.Normal + ")", () => OnConnectionLayerResponse(false), mInfo));
            // Sets the flag first, then continues down the same HTTPS path as the normal button.
            buttons.Add(new ScreenObjectSelectorDisplay(GUIStrings.Https + " (" + GUIStrings.AdvancedMode + ")", () => { mHttpsAdvancedMode = true; OnConnectionLayerResponse(false); }, mInfo));
            DialogMultiButtonVM msgbox = new DialogMultiButtonVM(mInfo, GUIStrings.Select ?? "", buttons);
            msgbox.Launch();
        }

        private void OnConnectionLayerResponse(bool useTcp)
        {
            // The TCP button records UseHttps as false. Both HTTPS buttons record true.
            mJoinServiceInfo.ServiceConnectionParams.UseHttps = !useTcp;
            PromptUserForServiceHost();
        }

        private void PromptUserForServiceHost()
        {
            // Pre-filled with the current host and checked with ComputerNameValidator.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(mInfo, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.ServiceHostEnter, mJoinServiceInfo.ServiceConnectionParams.ComputerName, OnServiceHostResponse, 256, ServiceConnectionParameters.ComputerNameValidator);
            prompt.Launch();
        }

        private void OnServiceHostResponse(string computerName)
        {
            // A dismissed host prompt ends the run with InvalidData.
            if (computerName != null)
            {
                mJoinServiceInfo.ServiceConnectionParams.ComputerName = computerName;
                PromptUserForPort();
            }
            else
                Finish(null, new ConditionInfo(ConditionCodes.InvalidData, ConditionLocations.DeviceJoinServiceInfoEntryProcess3, null));
        }

        private void PromptUserForPort()
        {
            // Uses the numeric key set, pre-filled with the current port as text, for example
            // "59008" when no initial values were given.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(mInfo, TouchScreenKeyboardKeySets.TenKey, GUIStrings.ServicePortEnter, mJoinServiceInfo.ServiceConnectionParams.Port.ToString(), OnPortResponse, 5, ServiceConnectionParameters.PortValidator);
            prompt.Launch();
        }

        private void OnPortResponse(string port)
        {
            // Null goes back to the host prompt. int.Parse throws on text that is not a whole
            // number within int range, so this relies on the entered text having passed
            // PortValidator.
            if (port != null)
            {
                mJoinServiceInfo.ServiceConnectionParams.Port = int.Parse(port);
                PromptUserToOverrideHttpsServicePath();
            }
            else
                PromptUserForServiceHost();
        }

        private void PromptUserToOverrideHttpsServicePath()
        {
            // Shared by both branches below. A true answer clears the custom path and moves on to
            // the streaming-path step. False opens the keyboard for a custom path.
            void OnResponse(bool useDefault)
            {
                if (useDefault)
                {
                    mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath = null;
                    PromptUserToOverrideHttpsStreamingPath();
                    return;
                }

                PromptUserForHttpsServicePath();
            }

            // Outside advanced mode, the default is taken without asking, so the service path
            // becomes null.
            if (!mHttpsAdvancedMode)
            {
                OnResponse(true);
                return;
            }

            DialogOverlayVM prompt = new DialogOverlayVM(GUIStrings.Select + ": " + GUIStrings.HttpsServicePath, mInfo, OnResponse, GUIStrings.Default, GUIStrings.Custom);
            prompt.Launch();
        }

        private void PromptUserForHttpsServicePath()
        {
            // Pre-filled with any current path. A null answer ends the run with InvalidData rather
            // than going back to the default/custom choice.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(mInfo, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.HttpsServicePath, mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath, httpsPath =>
            {
                if (httpsPath == null)
                {
                    Finish(null, new ConditionInfo(ConditionCodes.InvalidData, ConditionLocations.DeviceJoinServiceInfoEntryProcess7, null));
                    return;
                }

                mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath = httpsPath;
                PromptUserToOverrideHttpsStreamingPath();
            }, 256, ServiceConnectionParameters.HttpsPathValidator);
            prompt.Launch();
        }

        private void PromptUserToOverrideHttpsStreamingPath()
        {
            // True clears the streaming path and goes straight on to the time-server step. False
            // asks for a custom value.
            void OnResponse(bool useDefault)
            {
                if (useDefault)
                {
                    mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath = null;
                    OnServiceInfoAcquired();
                    return;
                }

                PromptUserForHttpsStreamingPath();
            }

            // Outside advanced mode, the streaming path is also left at its default without a
            // prompt.
            if (!mHttpsAdvancedMode)
            {
                OnResponse(true);
                return;
            }

            DialogOverlayVM prompt = new DialogOverlayVM(GUIStrings.Select + ": " + GUIStrings.HttpsStreamingPath, mInfo, OnResponse, GUIStrings.Default, GUIStrings.Custom);
            prompt.Launch();
        }

        private void PromptUserForHttpsStreamingPath()
        {
            // The validator checks the streaming path together with the service path already
            // chosen, which is null when that step kept its default.
            TouchScreenKeyboardOverlayVM prompt = new TouchScreenKeyboardOverlayVM(mInfo, TouchScreenKeyboardKeySets.FullKeyboard, GUIStrings.HttpsStreamingPath, mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath, httpsPath =>
            {
                if (httpsPath == null)
                {
                    Finish(null, new ConditionInfo(ConditionCodes.InvalidData, ConditionLocations.DeviceJoinServiceInfoEntryProcess8, null));
                    return;
                }

                mJoinServiceInfo.ServiceConnectionParams.HttpsStreamingPath = httpsPath;
                OnServiceInfoAcquired();
            }, 256, streamPath => ServiceConnectionParameters.HttpsPathsValidator(mJoinServiceInfo.ServiceConnectionParams.HttpsServicePath, streamPath));
            prompt.Launch();
        }

        private void OnServiceInfoAcquired()
        {
            PromptForTimeServer();
        }

        private void PromptForTimeServer()
        {
            DateTime? serviceTimeNow = null;
            // A host given as a local IP address, or a class whose SupportsTimeSync returns false,
            // finishes at once with success. With the base SupportsTimeSync, every run ends here.
            if (NetworkHelper.IsLocalIpAddress(mJoinServiceInfo.ServiceConnectionParams.ComputerName) || !SupportsTimeSync())
            {
                Log.Write("Using server for time sync not valid, continuing");
                Finish(mJoinServiceInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.DeviceJoinServiceInfoEntryProcess4, null));
            }
            else
            {
                Log.Write("Checking if service provides a time server at " + mJoinServiceInfo.ServiceConnectionParams.ComputerName);
                // The time query runs inside a please-wait overlay. serviceTimeNow is a local
                // captured by the lambda and written there.
                PleaseWaitVM wait = new PleaseWaitVM(() =>
                {
                    try
                    {
                        // Any exception from the query is treated as "no time server", and the run
                        // still succeeds with the entered info.
                        serviceTimeNow = TimeServerHelper.GetTimeServerTime(mJoinServiceInfo.ServiceConnectionParams.ComputerName);
                    }
                    catch (Exception ex)
                    {
                        Log.Write("PromptForTimeServer: GetTimeServerTime returned an unexpected error so assuming the service is not configured as a time server.  " + ex.Message);
                        Finish(mJoinServiceInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.DeviceJoinServiceInfoEntryProcess4, null));
                        return;
                    }

                    // A null time means the host answered without a time server, so the run
                    // finishes successfully without asking the user.
                    if (serviceTimeNow == null)
                    {
                        Log.Write("Time sync server not configured");
                        Finish(mJoinServiceInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.DeviceJoinServiceInfoEntryProcess4, null));
                        return;
                    }

                    Log.Write("Prompting user if they would like to elevate to make the service url a time server for this device");
                    // Asks whether to make the host this device's time source, and notes that this
                    // needs elevation. The answer goes to OnTimeServerResponse.
                    DialogOverlayVM prompt = new DialogOverlayVM(GUIStrings.SyncDeviceTimeToService + "\n(🛡" + GUIStrings.Elevated + ")", mInfo, OnTimeServerResponse);
                    prompt.Launch();
                }, GUIStrings.CheckingFor + ": " + GUIStrings.TimeServer, mInfo, ConditionLocations.DeviceJoinServiceInfoEntryProcessTimeServerCheck, null, true, () => Finish(mJoinServiceInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.DeviceJoinServiceInfoEntryProcessTimeServerCheck, null)));
                wait.Launch();
            }
        }

        /// <summary>
        /// Does nothing in the base class. A subclass overrides it to apply time sync using the
        /// collected info.
        /// </summary>
        protected virtual void ConfigureTimeSync(JoinServiceInfo joinInfo)
        {
        }

        /// <summary>
        /// Returning false here makes the base class skip the time-server check entirely.
        /// </summary>
        protected virtual bool SupportsTimeSync()
        {
            return false;
        }

        private void OnTimeServerResponse(bool useService)
        {
            // Errors caught by the helper finish the run with a null result and the reported
            // condition. Declining still finishes with success. Only accepting calls
            // ConfigureTimeSync before finishing.
            ExceptionHelper.ExceptionHandlerErrorCallback(ConditionLocations.DeviceJoinServiceInfoEntryProcessWritingTimeServer, e => Finish(null, e), () =>
            {
                if (useService)
                    ConfigureTimeSync(mJoinServiceInfo);
                Finish(mJoinServiceInfo, new ConditionInfo(ConditionCodes.Success, ConditionLocations.DeviceJoinServiceInfoEntryProcessWritingTimeServer, null));
            });
        }
    }
}
