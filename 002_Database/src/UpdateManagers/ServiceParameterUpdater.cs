/*
 * Saves the service parameters and keeps the employee named in the authentication settings in step
 * with them. ManageUpdate reads the current parameters into mPreviousItem and renames that
 * employee when the user name differs. In service mode it also notifies active devices of the
 * rename, stores the login as the password hash for SelfContained mode, and writes the collected
 * events to the event log and to RecordedEvents. The parameters are written last, together with
 * the optional SMTP password.
 */
using System.Collections.Generic;
using Database.ChangeLogging;
using Database.Update;
using Database.Validators;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.DbChange;
using ToolControlSystem.Wcf;

namespace Database.UpdateManagers
{
    public class ServiceParameterUpdater : IDbUpdateManager
    {
        private WcfServiceParameters mUpdate;
        /// <summary>
        /// Null means no new SMTP password was supplied; GetUpdateInfo reports only whether one was
        /// given, never its value.
        /// </summary>
        private string mSmtpPassword;
        private WcfServiceParameters mPreviousItem;
        /// <summary>
        /// Taken from the constructor's useDbIdentity argument. It gates the device notification,
        /// the access update and the event writing.
        /// </summary>
        private bool mIsService;

        public ConditionLocations ConditionLocation { get; } = ConditionLocations.ServiceParametersUpdated;

        private List<WcfEventLog> mRecordedEvents = new List<WcfEventLog>();

        // public method(s)
        public ServiceParameterUpdater(WcfServiceParameters update, string smtpPassword = null, bool useDbIdentity = false)
        {
            mUpdate = update;
            mSmtpPassword = smtpPassword;
            mIsService = useDbIdentity;
        }

        public string GetUpdateType()
        {
            return nameof(ServiceParameterUpdater);
        }

        public string GetUpdateInfo()
        {
            string pw = (mSmtpPassword == null) ? string.Empty : "Password updated; ";
            return pw + (mUpdate?.LogInfo() ?? "(Empty)");

        }

        public string GetPreviousInfo()
        {
            return mPreviousItem?.LogInfo() ?? "(Empty)";
        }

        public List<WcfEventLog> LogChanges(LogInfo logInfo)
        {
            return ServiceParametersChangeLogger.LogChanges(mUpdate, mSmtpPassword, mPreviousItem, logInfo);
        }

        public List<WcfEventLog> RecordedEvents { get => mRecordedEvents; }

        public List<ToolControlSystem.ValidationError> Validate(LogInfo logInfo)
        {
            return WcfServiceParametersValidator.Validate(mUpdate, mSmtpPassword, logInfo.DbConnection, mIsService);
        }
        public void ManageUpdate(LogInfo logInfo)
        {
            ServiceParametersDb dbServiceParameters = new ServiceParametersDb(logInfo.DbConnection);
            mPreviousItem = dbServiceParameters.GetServiceParameters();
            // Only update username if EmployeeId is set
            if (mUpdate.AuthenticationParams != null && mUpdate.AuthenticationParams.EmployeeId != null)
            {
                List<WcfEventLog> events = new List<WcfEventLog>();
                var employeeDb = new EmployeeDb(logInfo);
                var employee = employeeDb.GetById(mUpdate.AuthenticationParams.EmployeeId.Value);
                // A plain string comparison; equal names skip the rename, its event and the device
                // notification.
                if (employee.UserName != mUpdate.AuthenticationParams.EmployeeUserName)
                {
                    events.Add(EmployeeLogBuilder.UsernameChanged(logInfo.LogTime, logInfo.EmployeeId, employee.Id, employee.HomeLocationId, employee.UserName, mUpdate.AuthenticationParams.EmployeeUserName));
                    employee.UserName = mUpdate.AuthenticationParams.EmployeeUserName;
                    employeeDb.Update(employee);
                    if (mIsService)
                    {
                        var  pendingUpdateDb = new PendingUpdateDb(logInfo.DbConnection);
                        // Queues an Employee pending update for this employee, stamped with the
                        // log time, to every active device.
                        pendingUpdateDb.UpdateForActiveDevices(new WcfPendingUpdate(PendingUpdateTypes.Employee, employee.Id, logInfo.LogTime));
                    }
                }

                // Handle case of local database login change
                if (mIsService)
                {
                    // In SelfContained mode the login value from the settings is stored as the
                    // employee's password hash, without forcing a change.
                    if (mUpdate.AuthenticationParams.Mode == AuthenticationMode.SelfContained)
                    {
                        var accessDb = new EmployeeAccessDb(logInfo.DbConnection);
                        // Events from the access update join the username event, so both are
                        // written together below.
                        events.AddRange(EmployeeUpdater.UpdateEmployeeAccess(employee.Id, employee.HomeLocationId, accessDb,
                            new WcfEmployeeAccess()
                            {
                                EmployeeId = employee.Id,
                                Delete = false,
                                ForcePwChange = false,
                                PwHash = mUpdate.AuthenticationParams.Login
                            }, logInfo));
                    }
                    // Events are written here, inside the service-mode branch.
                    EventLogDb dbEventLog = new EventLogDb(logInfo.DbConnection, mIsService);
                    foreach (var evtLog in events)
                    {
                        dbEventLog.AddEventLog(evtLog);
                    }
                    mRecordedEvents.AddRange(events);
                    // Cleared before the parameters are saved, so the value just stored as a hash
                    // is not in the object passed to UpdateServiceParameters.
                    mUpdate.AuthenticationParams.Login = null;
                }
            }
            // Runs in every case, after any employee changes.
            dbServiceParameters.UpdateServiceParameters(mUpdate, mSmtpPassword);
        }
    }
}
