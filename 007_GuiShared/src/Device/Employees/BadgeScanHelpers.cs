/*
 * Resolves a scanned badge to an employee and can then check that employee's permissions at a
 * location. Every public overload funnels into the private core method. The core first rejects
 * scans whose source is excluded by the config, then opens a database connection and looks up the
 * employee by the scan value. It then passes the open connection and the employee to a check
 * supplied by the caller, and that check's result becomes the return value. Overloads that also
 * need the permission array capture it into a local variable from inside the check lambda.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Common;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using GuiShared.ViewModels;
using Database;
using Database.Update;

namespace GuiShared.Device.Employees
{
    public static class BadgeScanHelpers
    {
        /// <summary>
        /// Passes no check, so the core's result is always false and is discarded. Only the out
        /// employee matters: it is null when the source is excluded or no employee matches.
        /// </summary>
        public static ToolControlSystem.Wcf.WcfEmployee BadgeValidityCheck(
            IDisplayManagerBase info, WcfConfig config, UserScanData request)
        {
            BadgePermissionCheck(info, config, request, null, out WcfEmployee employee);
            return employee;
        }

        public static bool[] BadgePermissionCheck(IDeviceInfoBase info, UserScanData request,
            int locationId, out WcfEmployee employee)
        {
            bool[] permissions = null;
            // The lambda returns false because only the captured array is wanted. The array stays
            // null when the scan is rejected or no employee is found.
            BadgePermissionCheck(info, info.DeviceConfig, request, (dbConnection, emp) =>
            {
                permissions = new ProfileDb(dbConnection, false).GetEmployeeCombinedPermissions(emp.Id, locationId);
                return false;
            }, out employee);

            return permissions;
        }

        public static bool BadgePermissionCheck(IDeviceInfoBase info, UserScanData request, int locationId,
            Permissions requiredPermission, out WcfEmployee employee)
        {
            // Uses the device's own config to decide which scan sources are allowed.
            return BadgePermissionCheck(info, info.DeviceConfig, request, locationId, requiredPermission, out employee);
        }

        public static bool BadgePermissionCheck(IDisplayManagerBase info, WcfConfig config, UserScanData request, int locationId,
            Permissions requiredPermission, out WcfEmployee employee)
        {
            // A single permission is checked through the location tree rather than through the
            // combined permission array.
            return BadgePermissionCheck(info, config, request,
                (dbConnection, emp) => new LocationTreeDb(dbConnection).PermissionCheck(emp.Id, locationId, requiredPermission),
                out employee);
        }

        public static bool BadgePermissionCheck(IDeviceInfoBase info, UserScanData request, int locationId,
            List<Permissions> requiredPermissions, out WcfEmployee employee, out bool[] employeePermissions)
        {
            bool[] permissions = null;
            // The bool array is indexed by the enum value cast to int. For example, required [A,
            // B] with permissions[(int)A] true and permissions[(int)B] false gives false, yet
            // employeePermissions is still returned filled. An empty required list gives true
            // through All, so the result then only reflects whether the employee was found.
            bool badgeVerified = BadgePermissionCheck(info, info.DeviceConfig, request, (dbConnection, emp) =>
            {
                permissions = new ProfileDb(dbConnection, false).GetEmployeeCombinedPermissions(emp.Id, locationId);
                return requiredPermissions.All(p => permissions[(int)p]);
            }, out employee);

            employeePermissions = permissions;
            return badgeVerified;
        }

        /// <summary>
        /// The connection is disposed as soon as this method returns, so a check must finish all
        /// its database work inside the lambda.
        /// </summary>
        private static bool BadgePermissionCheck(IDisplayManagerBase info, WcfConfig config,
            UserScanData request, Func<DbConnection, WcfEmployee, bool> permissionCheck,
            out ToolControlSystem.Wcf.WcfEmployee employee)
        {
            // An excluded source returns false with a null employee and never touches the
            // database.
            if (!request.IsValidBadgeScanData(config))
            {
                Log.Write($"ScanValue {request.ScanValue} is being ignored because the source ({request.ScanSource}) is invalid.");
                employee = null;
                return false;
            }

            using (var dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
            {
                dbConnection.Open();
                employee = new EmployeeDb(dbConnection, false).GetByBadge(request.ScanValue);

                if (employee == null)
                {
                    Log.Write($"Badge {request.ScanValue} from {request.ScanSource} did not match any employee");
                    return false;
                }

                // A null check yields false even when the employee was found.
                return permissionCheck?.Invoke(dbConnection, employee) ?? false;
            }
        }

        public static bool IsValidBadgeScanData(this UserScanData data, IDeviceInfoBase info)
        {
            return data.IsValidBadgeScanData(info.DeviceConfig);
        }

        /// <summary>
        /// A null config, null Options or null exclusion list all leave the null-conditional result
        /// null, which becomes false, so every source is allowed.
        /// </summary>
        public static bool IsValidBadgeScanData(this UserScanData data, WcfConfig config)
        {
            if (config == null)
            {
                return true;
            }
            var result = config.Options?.ExcludedFromEmployeeBadgeScan?.Contains(data.ScanSource);
            return !(result ?? false);
        }
    }
}
