/*
 * Carries the database connection settings as a data contract: whether calls go through the
 * service, plus server, database, account and credentials. It also builds a log line from the
 * fields other than the credentials.
 */
using System.Runtime.Serialization;

namespace ToolControlSystem.Wcf
{
    [DataContract]
    public class WcfDbConnectionInfo
    {
        #region Construction
        public WcfDbConnectionInfo(bool useService, string server, string database, string account, string credentials)
        {
            UseServiceForDbCalls = useService;
            Server = server;
            Database = database;
            Account = account;
            Credentials = credentials;
        }
        #endregion

        #region Properties
        [DataMember]
        public bool UseServiceForDbCalls { get; set; }
        [DataMember]
        public string Server { get; set; }
        [DataMember]
        public string Database { get; set; }
        [DataMember]
        public string Account { get; set; }
        [DataMember]
        public string Credentials { get; set; }
        #endregion

        #region Functions
        public string LogInfo()
        {
            // Eight placeholders cover four name/value pairs. Credentials is not among the format
            // arguments, so it never appears in the log text.
            return string.Format("{0}: {1}; {2}: {3}; {4}: {5}; {6}: {7}; ",
                               nameof(UseServiceForDbCalls), UseServiceForDbCalls,
                               nameof(Server), Server, nameof(Database), Database, nameof(Account), Account);
        }
        #endregion
    }
}
