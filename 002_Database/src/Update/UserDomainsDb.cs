/*
 * Keeps the list of user domain strings in the UserDomains table. It can replace the whole list,
 * add or remove a single domain, and read every stored domain back.
 */
using System;
using System.Collections.Generic;
using System.Data;

namespace Database.Update
{
    public class UserDomainsDb
    {
        private readonly System.Data.Common.DbConnection mDbConnection;

        public UserDomainsDb(System.Data.Common.DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void UpdateToNewList(IEnumerable<string> newList)
        {
            // Replacing the list clears every existing row first and then inserts each new entry
            // one at a time. An empty sequence leaves the table empty, and duplicates in the input
            // are each sent to the insert.
            using (var deleteCommand = DalFactory.GetDbCommand(@"DELETE FROM UserDomains", mDbConnection))
            {
                deleteCommand.ExecuteNonQuery();
            }

            foreach (var domain in newList)
            {
                Add(domain);
            }
        }

        public void Add(string userDomain)
        {
            using (var insertCommand = DalFactory.GetDbCommand(@"INSERT INTO UserDomains (Domain)
            VALUES (@domainName);
            ", mDbConnection))
            {
                insertCommand.Parameters.Add(DalFactory.GetDbParameter("@domainName", SqlDbType.NVarChar, userDomain));
                insertCommand.ExecuteNonQuery();
            }
        }

        public void Delete(string userDomain)
        {
            // Null, empty or whitespace-only names are ignored, so no delete is sent for them.
            if (string.IsNullOrWhiteSpace(userDomain))
            {
                return;
            }

            using (var deleteCommand = DalFactory.GetDbCommand("DELETE FROM UserDomains WHERE Domain = @domainName", mDbConnection))
            {
                deleteCommand.Parameters.Add(DalFactory.GetDbParameter("@domainName", SqlDbType.NVarChar, userDomain));
                deleteCommand.ExecuteNonQuery();
            }
        }

        public List<string> GetListOfAll()
        {
            using (var getListCommand = DalFactory.GetDbCommand("SELECT * FROM UserDomains", mDbConnection))
            {
                using (var dbResults = getListCommand.ExecuteReader())
                {
                    var domains = new List<string>();
                    while (dbResults.Read())
                    {
                        // The Domain column is read by name, so the column order of SELECT * does
                        // not matter; a database null becomes an empty string through
                        // Convert.ToString.
                        domains.Add(Convert.ToString(dbResults["Domain"]));
                    }
                    return domains;
                }
            }
        }
    }
}
