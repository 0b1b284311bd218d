/*
 * Fetches the stored signature for one device session as a streamed file. The request pairs the
 * session id with the serial number of the device found at the given inventory location. The
 * stream content is read as text on first access and then cached.
 */
using System.Data.Common;
using ToolControlGUI.ServiceInterface;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib.Signatures
{
    public class EmployeeSignatureGetter : ServiceStreamGetter
    {
        private string mSignatureString;

        public EmployeeSignatureGetter(IStreamingInfo streamInfo, int deviceLocationId, int sessionId, DbConnectionStringBuilder dbConnectionString)
            : base(streamInfo, GetFileTransferRequest(deviceLocationId, sessionId, dbConnectionString))
        {
        }

        /// <summary>
        /// Static because its result is passed to the base constructor; the database connection is
        /// opened only for the device lookup and is disposed before the request is returned.
        /// </summary>
        private static WcfFileTransferRequest GetFileTransferRequest(int deviceLocationId, int sessionId,
            DbConnectionStringBuilder dbConnectionString)
        {
            string serialNumber;
            using (var sqlConnection = Database.DalFactory.GetDbConnection(dbConnectionString))
            {
                sqlConnection.Open();
                var device = new Database.Getters.WcfDeviceGetter(sqlConnection).GetByInventoryLocationId(deviceLocationId);
                serialNumber = device.SerialNumber;
            }
            return new WcfFileTransferRequest()
            {
                Type = FileTypes.EmployeeSignature,
                TypeIndex = sessionId,
                SerialNumber = serialNumber
            };
        }

        public string SignatureString
        {
            get
            {
                // Disposing the reader also disposes the underlying stream, so the text is cached
                // and the stream is read only once; an empty result is cached as well, since only
                // null triggers a read.
                if (mSignatureString == null)
                {
                    using (var r = new System.IO.StreamReader(TheStream))
                    {
                        mSignatureString = r.ReadToEnd();
                        r.Close();
                    }
                }
                return mSignatureString;
            }
        }
    }
}
