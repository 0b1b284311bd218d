using System.Data.Common;
using Database.Getters;
using Database.Update;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Saves and clears the sign-in details and connection parameters kept in the DB so a join to
    /// the service can resume after the app restarts.
    /// </summary>
    public static class DeviceServiceResumeJoin
    {
        /// <summary>
        /// Stores DeviceParameters in DB for restarting a join (should be called before restarting the app)
        /// </summary>
        public static void StoreCredentialsForRestart(JoinServiceInfo joinInfo, DbConnection dbConnection)
        {
            DeviceParametersDb parametersDb = new DeviceParametersDb(dbConnection);
            parametersDb.ServiceConnectionParametersStore(joinInfo.ServiceConnectionParams);
            // Only one token column is used for the primary credential: the badge if set,
            // otherwise the user name, with the credential type stored beside it so the reader
            // knows which it is.
            parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken, joinInfo.BadgeCredential ?? joinInfo.UserNameCredential, null, (int?)joinInfo.CredentialType, null, null);
            // The second token slot holds only the hashed login, which stays null for badge joins.
            parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, joinInfo.HashedUserLogin, null, null);
        }

        /// <summary>
        /// Stores DeviceParameters in DB for beginning a join (namely, to set it to resume for the connect workflow and to save the connection parameters) (should be called before launching ConnectWorkflow)
        /// </summary>
        public static void StoreCredentialsForConnect(JoinServiceInfo joinInfo, DbConnection dbConnection)
        {
            DeviceParametersDb parametersDb = new DeviceParametersDb(dbConnection);
            parametersDb.ServiceConnectionParametersStore(joinInfo.ServiceConnectionParams);
            // Marks the device to resume the connect workflow, and leaves no earlier restart
            // tokens behind that could be mistaken for a pending restart.
            parametersDb.UpdateSingleParameter(ParameterNamesDevice.InitialServiceConnectionCompleted, null, null, null, null, true);
            // Passing null clears only the DB rows; there is no in-memory parameters object to
            // reset at this point.
            ClearResumeTokens(parametersDb, null);
        }

        /// <summary>
        /// Clears the service connection parameters and any resume tokens/credentials from the device parameters object as well as from database parameters
        /// </summary>
        public static void ClearRestartCredentials(DbConnection dbConnection, WcfDeviceParameters deviceParameters)
        {
            var parametersDb = new DeviceParametersDb(dbConnection);
            deviceParameters.ServiceConnectionParams.ClearValues(); //clear this first since all of the other items need to be committed as updates to DB, but this can be a parameter add/delete
            parametersDb.ServiceConnectionParametersClear();
            ClearResumeTokens(parametersDb, deviceParameters);
        }

        /// <summary>
        /// Clears any resume tokens/credentials from the device parameters object as well as the database
        /// </summary>
        private static void ClearResumeTokens(DeviceParametersDb parametersDb, WcfDeviceParameters deviceParameters)
        {
            // The in-memory object is optional; the DB rows are cleared whether or not it is
            // given.
            if (deviceParameters != null)
            {
                deviceParameters.ResumeJoinServiceToken = null;
                deviceParameters.ResumeJoinServiceCredentialType = null;
            }
            parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken, null, null, null);
            if (deviceParameters != null)
            {
                deviceParameters.ResumeJoinServiceToken2 = null;
            }
            parametersDb.UpdateSingleParameter(ParameterNamesDevice.ResumeJoinServiceToken2, null, null, null);
        }
    }
}
