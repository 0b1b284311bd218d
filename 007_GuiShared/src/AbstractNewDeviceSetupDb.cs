/*
 * Implements the storage members of new-device setup with direct database calls on mInfo's
 * connection string, and hands the network setup menu and service join unchanged to a
 * platform-specific builder supplied at construction.
 */
using GuiShared.Device.NewDeviceSetup;
using GuiShared.ServiceInterface;
using System;
using System.Data.Common;
using System.Transactions;
using Database;
using ToolControlSystem;

namespace GuiShared
{
    /// <summary>
    /// Performs initial setup of new device.  Subclasses provide extended store functionality, specific validation, and GUI construction.
    /// </summary>
    public abstract class AbstractNewDeviceSetupDb : AbstractNewDeviceSetup
    {
        /// <summary>
        /// Receives only the two UI-bound calls; storage never goes through it.
        /// </summary>
        private readonly INewDeviceSetupPlatformBuilder mPlatformSpecificBuilder;

        protected AbstractNewDeviceSetupDb(IDeviceInfoBase info, INewDeviceSetupPlatformBuilder platformSpecificBuilder)
            : base(info)
        {
            mPlatformSpecificBuilder = platformSpecificBuilder;
        }

        protected override void WriteNewSerialNumber(string newSerialNumber)
        {
            // Opens a fresh connection for each write and disposes it when the table setup returns
            // or throws.
            using (DbConnection conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                new TableCreation(conn, TableCreation.DatabaseTargets.Device).NewDeviceTableSetup(newSerialNumber);
            }
        }

        protected override void ClearRejoinServiceCredentials()
        {
            // Complete is reached only if ClearRestartCredentials returns; if it throws, the scope
            // is disposed uncompleted and the transaction rolls back.
            using (var scope = new TransactionScope())
            {
                using (var dbConn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                {
                    dbConn.Open();
                    DeviceServiceResumeJoin.ClearRestartCredentials(dbConn, mInfo.DeviceParameters);
                    scope.Complete();
                }
            }
        }

        protected override void JoinServiceProcess(JoinServiceInfo joinInfo, Action<object> callback)
        {
            mPlatformSpecificBuilder.JoinServiceProcess(joinInfo, callback);
        }

        protected override void NetworkSetupMenu(string title, Action finishedCallback)
        {
            mPlatformSpecificBuilder.NetworkSetupMenu(title, finishedCallback);
        }
    }
}
