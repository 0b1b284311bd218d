/*
 * Runs WMI queries against Win32_ classes, either locally, returning one property as text, or on a
 * named remote machine, returning every matching object.
 */
using System;
using System.Collections.Generic;
using System.Management;
using Common;

namespace ToolControlOperations
{
    public static class WmiHelper
    {
        public static string RunQuery(string tableName, string methodName, string filter = null, string selects = "*", bool logProblems = true)
        {
            // Builds WQL such as "Select * from Win32_BIOS " for RunQuery("BIOS", "SerialNumber").
            // An optional filter clause is appended after the trailing space.
            var query = new ManagementObjectSearcher("Select " + selects + " from Win32_" + tableName + " " + filter);
            foreach (ManagementObject share in query.Get())
            {
                try
                {
                    // Returns the property of the first object that yields a value. If reading or
                    // converting it throws, the error is optionally logged and the next object is
                    // tried.
                    return share[methodName].ToString();
                }
                catch (Exception e)
                {
                    if (logProblems)
                        Log.Write(e);
                }
            }
            // Reached when the query returned no usable object.
            return null;
        }

        public static List<ManagementObject> RunRemoteQuery(string remoteMachineName, string tableName, string filter = null, string selects = "*")
        {
            // Connects to the remote root\CIMV2 namespace. Exceptions from Connect propagate to
            // the caller.
            var scope = new ManagementScope("\\\\" + remoteMachineName + "\\root\\CIMV2");
            scope.Connect();

            var selectQuery = new ObjectQuery("SELECT " + selects + " FROM Win32_" + tableName + " " + filter);

            var searcher = new ManagementObjectSearcher(scope, selectQuery);

            var mos = new List<ManagementObject>();

            foreach (ManagementObject share in searcher.Get())
            {
                mos.Add(share);
            }

            return mos;
        }
    }
}
