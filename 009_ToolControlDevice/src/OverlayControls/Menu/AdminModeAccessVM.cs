/*
 * Performs the service log-in step of the admin-mode access flow. It launches a login overlay
 * prefilled with the current employee's user name and logged-in state, then turns the overlay's
 * result into a WcfEmployee for the base class's callback. When a user name comes back, the
 * employee record is loaded from the database in a background task. An empty name, or the
 * handler's second action, reports null instead.
 */
using System;
using ToolControlDevice.ServiceInterface;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using Common;
using Database;
using Database.Update;
using ToolControlGUI.Employees.EmployeeAccess;
using ToolControlGUI;
using GuiShared.Device;

namespace ToolControlDevice.OverlayControls.Menu
{
    public class AdminModeAccessVM : AbstractAdminModeAccess
    {
        public AdminModeAccessVM(
            IDeviceInfo deviceInfo,
            Action<Action> launchCallback,
            bool autoLogoutOverride = false)
            : base(
                  deviceInfo,
                  launchCallback,
                  autoLogoutOverride)
        {
        }

        /// <summary>
        /// Returns as soon as the overlay is launched; the result arrives later through
        /// OnLoginResult.
        /// </summary>
        protected override void PerformServiceLogIn(Action<WcfEmployee> logInResultCallback)
        {
            new LoginOverlayVM(
                this.mDeviceInfoBase,
                (userName, result) => OnLoginResult(userName, result, logInResultCallback),
                this.mDeviceInfoBase.CurrentEmployee.UserName,
                this.mDeviceInfoBase.IsEmployeeLoggedIn).Launch();
        }

        private void OnLoginResult(
            string userName,
            ToolControlSystem.ConditionInfo result,
            Action<WcfEmployee> logInResultCallback)
        {
            GuiShared.ErrorHandlerFactory.BackgroundTaskWithDisplayHandler(
                ConditionLocations.ServiceConnectSetupVM_ServiceLogin,
                this.mDeviceInfoBase,
                () =>
                {
                    // A null or empty user name counts as a cancelled or failed login, and the
                    // condition info is then used only for the log line.
                    if (!string.IsNullOrEmpty(userName))
                    {
                        using (var dbConnection = DalFactory.GetDbConnection(this.mDeviceInfoBase.DbConnectionString))
                        {
                            dbConnection.Open();
                            EmployeeDb employeeDb = new EmployeeDb(dbConnection, false);
                            // The lookup takes two steps: the user name gives an id, and the id
                            // gives the full record. The connection is disposed when the using
                            // block ends, after the callback returns.
                            int id = employeeDb.GetIdForUserName(userName);
                            WcfEmployee employee = employeeDb.GetById(id);

                            logInResultCallback.Invoke(employee);
                        }
                    }
                    else
                    {
                        Log.Write("Service log in failed, cancelling: " + result.DevInfo());
                        logInResultCallback.Invoke(null);
                    }
                },
            () => logInResultCallback.Invoke(null));
        }
    }
}
