/*
 * Works out locker tool movements by comparing the tags read by RFID with the stored tag states. A
 * stored tool that is issued and is now read again counts as returned. A stored tool that is not
 * issued and is not read counts as taken, so it goes to ToolsToIssue. A read tag with no stored
 * state is unknown. ProcessTools does a single merge walk over two lists sorted by ordinal order.
 * GetUpdateList then turns the results into WCF change updates, and for returns it loads the
 * existing issued-tool records from the database.
 */
using System.Collections.Generic;
using System.Linq;
using System.Transactions;
using ToolControlDevice.Hardware.RfidReaders;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public static class ToolProcessor
    {
        /// <summary>
        /// Precondition: previousStateListSortedByTag must already be sorted by Tag in ordinal
        /// order, the same order used by string.CompareOrdinal. Otherwise the walk can step past a
        /// matching tag and report it wrongly.
        /// </summary>
        public static ToolProcessorResults ProcessTools(RfidReadSet readerResults, List<ToolTagStateData> previousStateListSortedByTag)
        {
            // Sorted list of read tags without duplicates
            var readTagsSortedAndUniqueList = readerResults.ReadTagInfoList
                                      .OrderBy(ti => ti.EpcTag, System.StringComparer.Ordinal)
                                      .GroupBy(ti => ti.EpcTag)
                                      .Select(g => g.First().EpcTag).ToList();

            var result = new ToolProcessorResults();
            // k indexes the read tags and m indexes the previous states. Each step of the walk
            // advances one or both.
            int k = 0;
            int m = 0;
            ToolTagStateData prevTag = null;
            string currentReadTag = null;
            while (m < previousStateListSortedByTag.Count)
            {
                // Once the read tags run out, the walk stops, and the loop below handles the
                // previous states that are left.
                if (k >= readTagsSortedAndUniqueList.Count)
                    break;
                prevTag = previousStateListSortedByTag[m];
                currentReadTag = readTagsSortedAndUniqueList[k];
                // Example: the previous states are A (not issued), B (issued) and D (not issued),
                // and the reads are B and C. A<B, so A is issued. B=B, so B is returned. D>C, so C
                // is unknown. The reads are then used up, and the tail loop issues D.
                var compRes = string.CompareOrdinal(prevTag.Tag, currentReadTag);
                if (compRes == 0)
                {
                    // A read tool that was not issued is still in place, so nothing is recorded
                    // for it.
                    if (prevTag.Issued)
                    {
                        result.ToolsToReturn.Add(prevTag);
                    }
                    m++;
                    k++;
                }
                else if (compRes < 0)
                {
                    // This previous tag sorts before the current read, so it was not read. A tool
                    // that is already issued stays issued and is not recorded again.
                    if (!prevTag.Issued)
                    {
                        result.ToolsToIssue.Add(prevTag);
                    }
                    m++;
                }
                else
                {
                    result.UnknownTags.Add(currentReadTag);
                    k++;
                }
            }

            // Every previous state after the last read tag was not read.
            while (m < previousStateListSortedByTag.Count)
            {
                prevTag = previousStateListSortedByTag[m++];
                if (!prevTag.Issued)
                {
                    result.ToolsToIssue.Add(prevTag);
                }
            }

            // Read tags that sort after every previous state have no stored state.
            while (k < readTagsSortedAndUniqueList.Count)
            {
                result.UnknownTags.Add(readTagsSortedAndUniqueList[k++]);
            }
            return result;
        }

        /// <summary>
        /// Holds ProcessTools' three outcome lists. The constructor leaves each one empty rather
        /// than null.
        /// </summary>
        public class ToolProcessorResults
        {
            public List<ToolTagStateData> ToolsToIssue;
            public List<ToolTagStateData> ToolsToReturn;            
            public List<string> UnknownTags;

            public ToolProcessorResults()
            {
                ToolsToIssue = new List<ToolTagStateData>();
                ToolsToReturn = new List<ToolTagStateData>();
                UnknownTags = new List<string>();
            }

            /// <summary>
            /// Builds one update per tool: all issues first, then all returns. Issues share a
            /// single UtcNow timestamp, use quantity 1 and the Durable behavior, and use employee
            /// -1 when there is no current employee.
            /// </summary>
            public List<WcfToolChangeUpdate> GetUpdateList(EventLogInfo info, System.Data.Common.DbConnectionStringBuilder dbConnectionString)
            {
                var updateDate = System.DateTime.UtcNow;
                var updates = new List<WcfToolChangeUpdate>();
                foreach (var toolToIssue in ToolsToIssue)
                {
                    var issuedTool = new WcfIssuedTool
                    {
                        ToolId = toolToIssue.ID,
                        LoggingToolId = toolToIssue.ID,
                        EmployeeId = info.CurrentEmployeeId ?? -1,
                        LocationId = info.WorkLocation?.Id,
                        WorkOrder = info.WorkOrder,
                        GenericId = info.LocationGeneric?.Id,
                        IssuedTime = updateDate,
                        IssueBehavior = IssueBehavior.Durable,
                        Quantity = 1,
                    };

                    // For issues the two numeric arguments are 1 and 0. For returns below they are
                    // reversed to 0 and 1.
                    updates.Add(new WcfToolChangeUpdate(toolToIssue.ID,
                          null,
                          new WcfIssuedToolUpdate(issuedTool,
                                                  info.CurrentEmployeeId ?? -1,
                                                  1,
                                                   0,
                                                  false),
                          null,
                          null,
                          null,
                          null,
                          null,
                          null,
                          null,
                          null,
                          null));
                }

                // The connection is opened even when ToolsToReturn is empty, and it is disposed
                // when the using block ends.
                using (var conn = Database.DalFactory.GetDbConnection(dbConnectionString))
                {
                    conn.Open();

                    var issuedToolsDb = new Database.Update.IssuedToolDb(conn);
                    foreach (var toolToReturn in ToolsToReturn)
                    {
                        // The tool's ID is used as the key for looking up its issued-tool record.
                        var issuedTool = issuedToolsDb.GetById(toolToReturn.ID);

                        updates.Add(new WcfToolChangeUpdate(toolToReturn.ID,
                                                            null,
                                                            new WcfIssuedToolUpdate(issuedTool,
                                                                                    info.CurrentEmployeeId ?? -1,
                                                                                    0,
                                                                                    1,
                                                                                    false),
                                                            null,
                                                            null,
                                                            null,
                                                            null,
                                                            null,
                                                            null,
                                                            null,
                                                            null,
                                                            null));
                    }
                }

                return updates;
            }

            /// <summary>
            /// Writes three headed sections, with a blank line after each of the first two.
            /// </summary>
            public string LogInfo()
            {
                var builder = new System.Text.StringBuilder();
                builder.AppendLine("ToolsToIssue");
                foreach (var issue in ToolsToIssue)
                {
                    builder.AppendLine(issue.LogInfo());
                }
                builder.AppendLine();
                builder.AppendLine("ToolsToReturn");
                foreach (var ret in ToolsToReturn)
                {
                    builder.AppendLine(ret.LogInfo());
                }
                builder.AppendLine();
                builder.AppendLine("UnknownTags");
                foreach (var unk in UnknownTags)
                {
                    builder.AppendLine(unk);
                }
                return builder.ToString();
            }
        }
    }
}
