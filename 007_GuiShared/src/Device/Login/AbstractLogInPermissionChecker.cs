/*
 * Turns badge scans from the event bus into login attempts. A scan that fails validation is
 * dropped. A valid scan goes to the most recently added reroute request if there is one. Otherwise
 * a scan matching the current employee is ignored, and any other scan goes to the subclass's
 * CheckLogInRequest. LogInPermissionCheckerDb requires the unlock permissions at the device
 * location: it publishes LogInStartEvent on success, and on denial it saves an event log and plays
 * a sound. Reroute requests are added and removed through LogInScanRouteRequestEvent, and Dispose
 * must be called to drop the three subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Common;
using Common.EventAggregator.Events;


using GuiShared.Device.Hardware;
using GuiShared.Device.Employees;
using static GuiShared.Events;

using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.Wcf;

namespace GuiShared.Device.Login
{
    public abstract class AbstractLogInPermissionChecker
    {
        protected readonly IDeviceInfoBase       mInfo;
        /// <summary>
        /// Used as a stack: only the last entry receives scans. Equality is by SubscriberId, so one
        /// id appears at most once.
        /// </summary>
        readonly List<LogInScanRouteRequest>     mRerouteRequestList = new List<LogInScanRouteRequest>();
        readonly object                          mLockObject         = new object();

        protected abstract void CheckLogInRequest(UserScanData request);

        /// <summary>
        /// A request given here is in force from the start, so scans are rerouted before any route
        /// event arrives.
        /// </summary>
        protected AbstractLogInPermissionChecker(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null)
        {
            mInfo = info;

            if (initialBlockingRequest != null)
            {
                mRerouteRequestList.Add(initialBlockingRequest);
            }

            // Scans are handled on a background thread, so scan handling and route changes can
            // overlap; the list is therefore guarded by mLockObject.
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Subscribe(OnLogInScanEvent, ThreadOption.BackgroundThread, true);
            mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Subscribe(OnLogInScanRouteRequestEvent, true);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Subscribe(OnUserScanIgnoreEvent, true);
        }

        public void Dispose()
        {
            mInfo.EventManager.GetEvent<UserScanReceivedEvent>().Unsubscribe(OnLogInScanEvent);
            mInfo.EventManager.GetEvent<LogInScanRouteRequestEvent>().Unsubscribe(OnLogInScanRouteRequestEvent);
            mInfo.EventManager.GetEvent<UserScanIgnoreEvent>().Unsubscribe(OnUserScanIgnoreEvent);
        }

        private void OnUserScanIgnoreEvent(bool ignoreScans)
        {
            // True pushes a route whose callback does nothing, which swallows scans; false removes
            // it. Both use the id "ignore scans".
            OnLogInScanRouteRequestEvent(new LogInScanRouteRequest(ignoreScans, "ignore scans", "manual ignore", x => { }));
        }

        void OnLogInScanRouteRequestEvent(LogInScanRouteRequest routingRequest)
        {
            lock (mLockObject)
            {
                // Removing first means a re-subscribe moves the id to the end of the list. An
                // unsubscribe request matches by id alone and only removes.
                mRerouteRequestList.Remove(routingRequest);

                if (routingRequest.IsSubscribing)
                {
                    mRerouteRequestList.Add(routingRequest);
                }
            }
        }

        private void OnLogInScanEvent(UserScanData request)
        {
            // Ignore invalid scans
            if(!BadgeScanHelpers.IsValidBadgeScanData(request, mInfo))
            {
                // Invalid scans are dropped before any routing or login check.
                Log.Write($"Ignoring invalid badge scan data: {request.LogInfo()}");
                return;
            }

            // Handle alternate routing if in effect (used for the multiple page login at explosives cabinet)
            if (HandleAlternateScanRouting(request))
            {
                // A rerouted scan never reaches the login path.
                return;
            }

            // Start the regular login
            BadgeMatchesEmployee(mInfo, mInfo.CurrentEmployee, request, 
                () =>
                {
                    // A scan matching the employee already logged in starts no new login.
                    Log.Write("Credentials match current employee, ignoring log in attempt");
                },
                () =>
                {
                    // Any other valid scan goes to the subclass's permission check.
                    CheckLogInRequest(request);
                });
        }
        
        protected virtual void BroadcastLogInEvent(UserScanData request, WcfEmployee employee)
        {
            // Publish the start login event
            Log.Write($"Starting login for employee {employee.Id} ({employee.DisplayName})");
            // Subscribers receive the employee returned by the permission check.
            mInfo.EventManager.GetEvent<LogInStartEvent>().Publish(employee);
        }

        bool HandleAlternateScanRouting(UserScanData request)
        {
            LogInScanRouteRequest lastRequest;
            lock (mLockObject)
            {
                // Only the snapshot is taken under the lock; the callback runs outside it, so the
                // list is not held while the callback works.
                lastRequest = mRerouteRequestList.LastOrDefault();
            }

            if (lastRequest != null)
            {
                lastRequest.Callback?.Invoke(request);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Helper method to determine if a badge scan matches an employee. Wraps
        /// BadgeScanHelpers.IsValidBadgeScanData and will report the scan as
        /// invalid if it doesn't pass that check.
        /// </summary>
        public static void BadgeMatchesEmployee(IDeviceInfoBase info, WcfEmployee employee, UserScanData scanData, Action matchCallback = null, Action noMatchCallback = null, Action invalidScanCallback = null)
        {
            // Handle what to do if the scan is invalid
            if (!BadgeScanHelpers.IsValidBadgeScanData(scanData, info))
            {
                Log.Write(Log.Type.Warning, $"Invalid badge scan detected. An invalid scan shouldn't have made it this far. Check for code problems. {scanData.LogInfo() }");
                // The caller decides how to handle invalid scans; without this callback, an
                // invalid scan only produces the warning.
                invalidScanCallback?.Invoke();
                return;
            }

            // Check to see if the scan available that match either the employee's
            // badge or temporary badge, then issue the appropriate callback.
            string scan = scanData.ScanValue;
            // The comparison ignores case, so a scan of "ab12" matches a badge of "AB12". The
            // primary badge is checked first, then the temporary badge if one exists.
            if (string.Equals(employee.Badge, scan, StringComparison.OrdinalIgnoreCase))
            {
                matchCallback?.Invoke();
            }
            else if (employee.TemporaryBadge != null &&
                     string.Equals(employee.TemporaryBadge.Badge, scan, StringComparison.OrdinalIgnoreCase))
            {
                matchCallback?.Invoke();
            }
            else
            {
                // Called when neither badge matches, including when there is no temporary badge.
                noMatchCallback?.Invoke();
            }
        }
    }

    public class LogInPermissionCheckerDb
        : AbstractLogInPermissionChecker
    {
        protected readonly bool         mBlockAccessWhenLockedDown;
        /// <summary>
        /// The default requires both unlock flags combined. The field is protected and not
        /// readonly, so a subclass can change the permission it checks.
        /// </summary>
        protected          Permissions  mLogInPermission = Permissions.StateChanging_Unlock | Permissions.StateChanging_Unlock_Finish;

        public LogInPermissionCheckerDb(IDeviceInfoBase info, LogInScanRouteRequest initialBlockingRequest = null, bool blockAccessWhenLockedDown = false) : base(info, initialBlockingRequest)
        {
            mBlockAccessWhenLockedDown = blockAccessWhenLockedDown;
        }
        
        protected override void CheckLogInRequest(UserScanData request)
        {
            // Check for permissions
            if (BadgeScanHelpers.BadgePermissionCheck(mInfo, request, mInfo.DeviceLocation.Id, mLogInPermission, out var employee))
            {
                // The employee comes from the permission check's out parameter.
                BroadcastLogInEvent(request, employee);
            }
            else
            {
                // On denial the employee may be null; OnUserAccessDenied handles that with
                // employee?.Id.
                OnUserAccessDenied(employee, request);
            }
        }

        protected virtual void OnUserAccessDenied(WcfEmployee employee, UserScanData request)
        {
            // The raw scan value is logged only when no employee was found and the source is not the
            // keyboard; otherwise the id is recorded instead.
            mInfo.SaveEventLogToDatabase(AccessLogBuilder.UnlockedFailedUnauthorizedUser(mInfo.EventInfo, employee?.Id, request.ScanSource.GetDataIdValueForScanSource(mInfo.GuiType),
                                        employee != null ? null : (request.ScanSource == UserScanSources.Keyboard ? null : request.ScanValue)));

            // The access-denied sound plays after the event log is saved.
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish( new SoundInfo(SoundFiles.AccessDenied) );
        }
    }

    public class LogInScanRouteRequest
    {
        public string        SubscriberId { get; }
        public bool          IsSubscribing { get; }
        public Action<UserScanData> Callback { get; }
        public string Description { get; }

        public LogInScanRouteRequest(bool isSubscribing, string id, string description, Action<UserScanData> callback)
        {
            IsSubscribing = isSubscribing;
            SubscriberId = id;
            Description = description;
            Callback = callback;
        }

        /// <summary>
        /// Only SubscriberId counts, so a request with the same id but a different callback or
        /// IsSubscribing flag is equal. This lets an unsubscribe remove the matching subscribe.
        /// </summary>
        public override bool Equals(object obj)
        {
            return (obj is LogInScanRouteRequest request) && request.SubscriberId == SubscriberId;
        }

        public override int GetHashCode()
        {
            // The hash uses only SubscriberId, matching Equals, so list removal and any hashed
            // lookup agree.
            return SubscriberId.GetHashCode();
        }
    }
}
