/*
 * Holds SQL fragments and a query builder shared by the update classes. Both subqueries filter by
 * an employee bound as @viewingEmployeeId, which the command running them must supply.
 */
using ToolControlSystem.Enums;

namespace Database.Update
{
    public static class QueryStrings
    {
        /// <summary>
        /// Pairs each location with the targets granted by the employee's profiles, taking profiles
        /// held at an ancestor location either directly or through a group. The text ends after the
        /// inner union and selects from an alias pg that it never defines, so more SQL must follow
        /// before it can run.
        /// </summary>
        public const string HeldProfilesSubQuery = @"
(SELECT DISTINCT
   Descendant AS LocationId
  ,pg.TargetProfileId
  FROM
  (  SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
       INNER JOIN Profiles P ON elp.ProfileId = P.ID
      WHERE elp.EmployeeId = @viewingEmployeeId
     UNION
     SELECT
       tree.Descendant
      ,P.Id
     FROM LocationsClosure tree
       INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
       INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
       INNER JOIN Profiles p ON p.ID = glp.ProfileId
     WHERE eg.EmployeeId = @viewingEmployeeId)";

        /// <summary>
        /// For each location, yields 1 when any profile the employee holds there has the permission
        /// column set, else 0. The enum name becomes the column name, and adding 0 makes the value
        /// numeric for MAX.
        /// </summary>
        public static string PermissionSubQuery(Permissions permission) { return $@"
(SELECT
   Descendant
  ,MAX(perm) AS IsVisible
FROM(
  SELECT
     tree.Descendant
    ,COALESCE(Max(P.{permission}+0), 0) AS perm
  FROM LocationsClosure tree
    INNER JOIN Employees_Locations_Profiles elp ON elp.LocationId = tree.Ancestor
    INNER JOIN Profiles P ON elp.ProfileId = P.ID
  WHERE elp.EmployeeId = @viewingEmployeeId
  GROUP BY tree.Descendant
  UNION
  SELECT
     tree.Descendant
    ,COALESCE(Max(P.{permission}+0), 0) AS perm
  FROM LocationsClosure tree
    INNER JOIN Groups_Locations_Profiles glp ON tree.Ancestor = glp.LocationId
    INNER JOIN Employees_Groups eg ON eg.GroupId = glp.GroupId
    INNER JOIN Profiles p ON p.ID = glp.ProfileId
  WHERE eg.EmployeeId = @viewingEmployeeId
  GROUP BY tree.Descendant
) q GROUP BY Descendant)"; }

        /// <summary>
        /// Returns 1 if id 1 is free. Otherwise it returns the lowest id below the literal bound
        /// whose successor is free, plus one. Example: ids 1, 2, 3, 5 give 4.
        /// </summary>
        public static string NextAvailableLocalizedIDQuery(string tableName, string idColumnName)
        {
            return
                $@"
SELECT
    CASE(SELECT MIN({idColumnName}) FROM {tableName} WHERE {idColumnName} = 1)
        WHEN 1 THEN
        (
            SELECT MIN(curr.{idColumnName}) + 1
                from {tableName} as curr
            LEFT JOIN {tableName} as next on curr.{idColumnName} + 1 = next.{idColumnName}
                where curr.{idColumnName} < {99998} AND next.{idColumnName} is null
            )
        ELSE 1
    END";
        }
    }
}
