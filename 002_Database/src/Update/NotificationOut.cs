/*
 * Plain holder for a source id, an optional employee or group target, email and cell phone
 * details, and a SendEmail flag defaulting to false.
 */
using System.Data.Common;
using System.Data.SqlClient;

namespace Database.Update
{
    public class NotificationOut
    {
        public int SourceId = 0;
        public int? DestEmployeeId = null;
        public int? DestGroupId = null;
        public string EmailAddress;
        public int Carrier = 0;
        public string CellPhone;
        public bool SendEmail = false;
    }
}
