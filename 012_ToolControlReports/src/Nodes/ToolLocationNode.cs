/*
 * Describes a tool's storage-location column group and supplies the SQL that names each location
 * by a path. The constructor attaches three children, all with string filters: location name
 * (selected, width 2), customer id (off) and notes (off, width 2). StorageLocationNamesQuery picks
 * the dialect for the configured engine. Its query returns rows that pair each location ID with a
 * slash-joined chain of names, running from the nearest qualifying ancestor down the closure rows
 * to that location.
 */
using System;
using System.Data.Common;
using System.Runtime.Serialization;

using ToolControlOperations;

using ToolControlSystem.Enums;
using ToolControlSystem.EventLog;
using ToolControlSystem.Wcf;

using Reports;

using Database;
using Database.Getters;
using Database.Update;
using ToolControlSystem.LocalizedText;

namespace ToolControlReports.Nodes
{
    [DataContract]
    public class ToolLocationNode
        : ReportTreeNode
    {
        public ToolLocationNode(
              ReportTreeNode parent
            , bool isSelected
            , ReportFilterInfo filterInfo)

                : base(
                      parent
                    , ReportHeadersEnum.ToolLocationObject
                    , isSelected
                    , 0
                    , filterInfo
                    , true)
        {
            var children = new ObservableCollectionRange<ReportTreeNode>();
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ToolStorageLocationName
                , isSelected: true
                , widthMultiplier: 2F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ToolStorageCustomerID
                , isSelected: false
                , widthMultiplier: 1F
                , filterInfo: new ReportStringFilter()));
            children.Add(new ReportTreeNode(
                  parent: this
                , header: ReportHeadersEnum.ToolStorageLocationNotes
                , isSelected: false
                , widthMultiplier: 2F
                , filterInfo: new ReportStringFilter()));
            Children = children;
        }

        private ToolLocationNode()
        { }

        /// <summary>
        /// For each location, the devDepth subquery takes the smallest closure depth to an ancestor
        /// that either passes the location-type filter built for alias aLoc or is the root
        /// location. The path then joins the ancestors at or below that depth, deepest first.
        /// Example: closure rows at depths 2, 1 and 0 named Shop, Cabinet and Bin, with the nearest
        /// match at depth 2, give Shop/Cabinet/Bin. A location with no matching ancestor has no
        /// devDepth row and gets a NULL path.
        /// </summary>
        public static string StorageLocationNamesQuery()
        {
            // Only SQL Server and SQLite are handled; any other engine throws.
            switch (DalFactory.SQLEngine)
            {
                case DalFactory.SQLEngineType.SQLServer:
                    // FOR XML PATH('') concatenates the '/'-prefixed names into one string, and
                    // STUFF(..., 1, 1, '') then removes the leading slash.
                    return String.Format(@"
SELECT pathGet.locID, pathGet.thePath
FROM
    (SELECT innerLoc.ID as locID, 
        thePath = STUFF(
            (SELECT '/' + loc.Name
            FROM LocationsClosure tree
            INNER JOIN(
                SELECT MIN(lc.Depth) as Depth, lc.Descendant
                FROM LocationsClosure as lc
                INNER JOIN Locations as aLoc on aLoc.ID = lc.Ancestor
                WHERE {0}
                OR aLoc.ID = {1}
                GROUP BY lc.Descendant
            ) as devDepth on devDepth.Descendant = innerLoc.ID
            INNER JOIN Locations AS loc ON Id = tree.Ancestor
            WHERE tree.Descendant = innerLoc.ID AND tree.Depth <= devDepth.Depth
            ORDER BY tree.Depth DESC
            FOR XML PATH('')
            )
        , 1, 1, '')
        FROM Locations innerLoc
        GROUP BY innerLoc.ID) AS pathGet
",
                        Database.Update.LocationTreeDb.GenerateToolStorageQueryFilterLocationTypes("aLoc"),
                        EventLog.ROOT_LOCATION_ID
                        );

                case DalFactory.SQLEngineType.SQLite:
                    // GROUP_CONCAT joins the names from the depth-ordered inner select with '/' as
                    // the separator, so there is no leading slash to trim.
                    return String.Format(@"
    SELECT 
        outerLoc.ID as locID, 
        (
            SELECT GROUP_CONCAT(theName, '/')
            FROM (
                SELECT innerLoc.Name as theName
                FROM LocationsClosure tree
                INNER JOIN(
                    SELECT MIN(lc.Depth) as Depth, lc.Descendant
                    FROM LocationsClosure as lc
                    INNER JOIN Locations as aLoc on aLoc.ID = lc.Ancestor
                    WHERE {0}
                    OR aLoc.ID = {1}
                    GROUP BY lc.Descendant
                ) as devDepth on devDepth.Descendant = outerLoc.ID
                INNER JOIN Locations AS innerLoc ON Id = tree.Ancestor
                WHERE tree.Descendant = outerLoc.ID AND tree.Depth <= devDepth.Depth
                ORDER BY tree.Depth DESC
            )
        ) as thePath
        FROM Locations outerLoc
        GROUP BY outerLoc.ID
",
                        Database.Update.LocationTreeDb.GenerateToolStorageQueryFilterLocationTypes("aLoc"),
                        EventLog.ROOT_LOCATION_ID
                        );
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
