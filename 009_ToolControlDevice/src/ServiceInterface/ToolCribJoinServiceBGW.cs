/*
 * Joins a new service through the shared kit handler and treats every serial number but one fixed
 * value as a restore. On a device-locked error, it clears the stored lock parameter in the
 * database before the usual error handling runs.
 */
using Database;
using Database.Update;
using GuiShared;
using GuiShared.ServiceInterface;
using ToolControlSystem.Enums;
using System.Data.Common;

namespace ToolControlDevice.ServiceInterface
{
    /// <summary>
    /// A bgw to join to a new service and process the data retrieved
    /// </summary>
    public class ToolCribJoinServiceBGW : AbstractJoinServiceBgwKitHandler
    {
        public ToolCribJoinServiceBGW(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired) :
            base(info, deviceSerialNumber, joinInfo, restartRequired)
        {
        }

        /// <summary>
        /// For example, serial "Z99AA000" gives false, while any other string, including null,
        /// gives true.
        /// </summary>
        protected override bool IsRestore => mDeviceSerialNumber != "Z99AA000";

        protected override void DoWorkErrorHandler(ToolControlSystem.ToolControlException tce)
        {
            // Only the DeviceLocked condition touches the database; every other condition goes
            // straight to the base handler.
            if (tce.Condition.Condition == ConditionCodes.DeviceLocked)
            {
                using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    conn.Open();
                    //ignore the result since we are already locked down
                    var dParamsDb = new DeviceParametersDb(conn);
                    // Writes null to DeviceIsLocked, and the connection is closed before the base
                    // handler runs.
                    dParamsDb.UpdateSingleParameter((ParameterNamesDevice.DeviceIsLocked), null);
                }
            }
            base.DoWorkErrorHandler(tce);
        }
    }
}
