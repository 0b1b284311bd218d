/*
 * Handles a service result that needs an admin login. Unless the current employee is the locked
 * default, it shows a login overlay and blocks until the overlay's callback fires. It returns true
 * only when that callback supplied a non-empty user name.
 */
using Common;
using GuiShared;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using System;
using System.Threading;
using System.Windows;
using ToolControlGUI.Employees.EmployeeAccess;

namespace ToolControlGUI.ServiceInterface
{
    public class ServiceOperationWrapperFramework : ServiceOperationWrapper
    {
        public ServiceOperationWrapperFramework(IDisplayManagerBase info)
            : base(info)
        {
        }


        protected override bool HandleAdminLoginRequired()
        {
            // A locked session skips the prompt and returns false.
            if (mInfo.CurrentEmployee.Id != EmployeeDefaults.EmployeeLocked.Id)
            {
                string userNameResult = null;
                using var resetEvent = new ManualResetEvent(false);
                new LoginOverlayVM(mInfo, (userName, result) =>
                {
                    userNameResult = userName;
                    resetEvent.Set();
                }, mInfo.CurrentEmployee.UserName, true).Launch();
                // The calling thread waits here until the overlay callback sets the event; the
                // using declaration disposes the event when the method exits.
                resetEvent.WaitOne();
                    if (!String.IsNullOrEmpty(userNameResult))
                    {
                        Log.Write("Admin Login Successful: " + userNameResult);
                        return true;
                    }
            }
            return false;
        }
    }
}
