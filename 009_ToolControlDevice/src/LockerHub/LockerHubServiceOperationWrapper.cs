/*
 * Runs a service operation through the display manager's service wrapper. When the service fails
 * with the employee-entry fatal condition and badge login was requested, it logs in with the
 * current employee's badge and retries the operation once. The Action overload funnels into the
 * generic one.
 */
using System;
using GuiShared;
using ToolControlGUI;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.LockerHub;

internal static class LockerHubServiceOperationWrapper
{
    public static void TryServiceOp_Exception(IDisplayManagerInfo info, ConditionLocations location, Action operation, bool attemptBadgeLogin, bool throwIfNoInterface = true)
    {
        // Wraps the action as a function returning null, so both overloads share the same retry
        // path.
        TryServiceOp_Exception(info, location, () =>
        {
            operation();
            return (object)null;
        }, attemptBadgeLogin, throwIfNoInterface);
    }

    public static T TryServiceOp_Exception<T>(IDisplayManagerInfo info, ConditionLocations location, Func<T> operation, bool attemptBadgeLogin, bool throwIfNoInterface = true)
    {
        try
        {
            return info.ServiceWrapper.TryServiceOp_Exception<T>(location, operation, attemptBadgeLogin, throwIfNoInterface);
        }
        catch (ToolControlException e)
        {
            // Any other condition, or a call that asked for no badge login, rethrows unchanged.
            if (!attemptBadgeLogin || e.Condition.Condition != ConditionCodes.ServiceTruck_Fatal_EmployeeEntry)
            {
                throw;
            }

            // A null login result counts as a failure and rethrows the original exception. The
            // retry below passes false for badge login, so it cannot loop.
            if (info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.ToolControlService_DropOffDevicesLogIn, () => info.ServiceInterface.LogIn(AuthenticationCredentialTypes.Badge, info.CurrentEmployee.Badge, null), false, true) == null)
            {
                throw;
            }

            // Try once more after device login
            // ReSharper disable once TailRecursiveCall
            return info.ServiceWrapper.TryServiceOp_Exception(location, operation, false, throwIfNoInterface);
        }
    }
}
