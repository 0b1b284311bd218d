/*
 * Builds master tools together with their master maintenances, kit template children and kit
 * parents. A main query joins master tools to master maintenances and is folded row by row into
 * one item per tool. Two further queries join the same master tool getter to parent/child links,
 * once on ParentId and once on ChildId, and add those links to the items already built.
 * GetJoinedGetters creates the master tool getter that Table, OrderBy, the key members and
 * GetMultiQueryJoinedGetter all read, so it must run before any of them.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.DataObjects;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
  public class MasterToolWithRelationshipInfoGetter : AbstractMultiQueryGetter<MasterToolWithRelationshipInfo>
  {
    private WcfMasterToolGetter mWcfMasterToolGetter;
    private WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
    private WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Children;
    private WcfMasterToolParentChildGetter mWcfMasterToolParentChildGetter_Parents;
    protected override List<string> ColumnNames { get; } = new List<string>();

    public MasterToolWithRelationshipInfoGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache)
      : base(dbConnection, udfCache) { }

    public override string Table => mWcfMasterToolGetter.Table;
    protected override string LocalAlias => "mtwr";
    protected override string TableWithAlias => Table + " AS " + mWcfMasterToolGetter.Alias;
    internal override string PrimaryKey => mWcfMasterToolGetter.PrimaryKey;


    internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
      => mWcfMasterToolGetter.GetPrimaryKeyFilters(key);

    protected override int GetPrimaryKey(MasterToolWithRelationshipInfo item) => item.MasterTool.Id;
    public override int GetMaxId() => mWcfMasterToolGetter.GetMaxId();
    public override int GetNextAvailableLocalId() => mWcfMasterToolGetter.GetNextAvailableLocalId();
    protected override List<IQueryBuilder> GetJoinedGetters()
    {
      mWcfMasterToolGetter = new WcfMasterToolGetter(mDbConnection, mUserDefinedFieldCache, Alias);
      // Maintenances are joined where their MasterToolID equals the tool row's ID, so a tool with
      // several maintenances yields several rows.
      mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias, "MasterToolID = " + mWcfMasterToolGetter.Alias + ".ID");

      return new List<IQueryBuilder> { mWcfMasterToolGetter, mWcfMasterMaintenanceGetter };
    }


    protected override List<MultiQuery> GetMultiQueryJoinedGetter()
    {
      // Children are links whose ParentId is this tool; parents are links whose ChildId is this
      // tool.
      mWcfMasterToolParentChildGetter_Children = new WcfMasterToolParentChildGetter(mDbConnection, Alias, "ParentId = " + mWcfMasterToolGetter.Alias + ".ID");
      mWcfMasterToolParentChildGetter_Parents = new WcfMasterToolParentChildGetter(mDbConnection, Alias, "ChildId = " + mWcfMasterToolGetter.Alias + ".ID");

      return new List<MultiQuery>
      {
        new MultiQuery
        {
          // Each query reuses the master tool getter so its rows carry the tool ID the extractor
          // needs to find the item. Sorting by tool ID first, then by link ID and
          // LocationGenericsId, keeps each tool's rows together and its links in a fixed order.
          JoinedGetters = new List<IQueryBuilder> { mWcfMasterToolGetter, mWcfMasterToolParentChildGetter_Children },
          Extractor = x => ExtractFromDataReader_KitTemplate(x.Item1, x.Item2, x.Item3),
          OrderByOverride = OrderBy 
            + ", " + mWcfMasterToolParentChildGetter_Children.Alias + "_ChildId"
            + ", " + mWcfMasterToolParentChildGetter_Children.Alias + "_LocationGenericsId",
        },
        new MultiQuery
        {
          JoinedGetters = new List<IQueryBuilder> { mWcfMasterToolGetter, mWcfMasterToolParentChildGetter_Parents },
          Extractor = x => ExtractFromDataReader_KitParents(x.Item1, x.Item2, x.Item3),
          OrderByOverride = OrderBy 
            + ", " + mWcfMasterToolParentChildGetter_Parents.Alias + "_ParentId"
            + ", " + mWcfMasterToolParentChildGetter_Parents.Alias + "_LocationGenericsId",
        },
      };
    }

    protected override string OrderBy => "ORDER BY " + mWcfMasterToolGetter.Alias + "_ID";
    
    /// <summary>
    /// Gathers joins, parameters and WHERE filters through the master tool getter's AddFiltering,
    /// then passes them with offset and limit to GetAll, which also supplies count.
    /// </summary>
    public List<MasterToolWithRelationshipInfo> FilterBy(int offset, int limit, out int count,
      bool? deactivated = null,
      string partNumber = null, int? issueBehavior = null, int? returnVerify = null, int? issueVerify = null,
      string tag = null, string description_search = null)
    {
      List<string> filters = new List<string>();
      List<string> joins = new List<string>();
      List<DbParameter> parameters = new List<DbParameter>();

      mWcfMasterToolGetter.AddFiltering(joins, parameters, filters, deactivated, partNumber, issueBehavior, returnVerify, issueVerify,
        tag, description_search);

      return GetAll(offset, limit, out count, additionalJoins: joins, filters: filters, parameters: parameters);
    }

    protected override bool SingleItemRequiresMutipleReads => true;

    public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
      => throw new System.NotSupportedException();

    public override MasterToolWithRelationshipInfo ExtractFromDataReader(DbDataReader dr, 
      List<MasterToolWithRelationshipInfo> items, MasterToolWithRelationshipInfo lastItem)
    {
      MasterToolWithRelationshipInfo currentItem;
      // Rows come sorted by tool ID, so a change of ID means a new tool. Its three lists start
      // empty so the adds below and in the kit extractors never meet null.
      if (lastItem?.MasterTool.Id != mWcfMasterToolGetter.ExtractIdFromDataReader(dr))
      {
        currentItem = new MasterToolWithRelationshipInfo
        {
          MasterTool = mWcfMasterToolGetter.ExtractFromDataReader(dr),
          MasterMaintenances = new List<WcfMasterMaintenance>(),
          KitParents = new List<WcfMasterToolParentChild>(),
          KitTemplate = new List<WcfMasterToolParentChild>(),
        };
        items.Add(currentItem);
      }
      else
      {
        currentItem = lastItem;
      }

      // This runs for every row, including a tool's first. A tool with maintenances m1 and m2
      // arrives as two rows and ends with both; a null result adds nothing.
      WcfMasterMaintenance maintenaince = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr);
      if (maintenaince != null)
        currentItem.MasterMaintenances.Add(maintenaince);

      return currentItem;
    }


    private MasterToolWithRelationshipInfo ExtractFromDataReader_KitTemplate(
      DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
    {
      MasterToolWithRelationshipInfo currentItem;
      int? currentKey = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);
      // The item must already exist from the main query: the dictionary indexer finds it by tool
      // ID and throws if that ID is absent. Consecutive rows of the same tool reuse lastItem
      // without a lookup.
      if (lastItem?.MasterTool.Id != currentKey)
      {
        currentItem = itemDictionary[currentKey.Value];
      }
      else
      {
        currentItem = lastItem;
      }

      // Each row adds at most one child link, so a tool with three children ends with three
      // KitTemplate entries in ChildId order.
      WcfMasterToolParentChild kitChild = mWcfMasterToolParentChildGetter_Children.ExtractFromDataReader(dr);
      if (kitChild != null)
        currentItem.KitTemplate.Add(kitChild);

      return currentItem;
    }

    private MasterToolWithRelationshipInfo ExtractFromDataReader_KitParents(
      DbDataReader dr, IDictionary<int, MasterToolWithRelationshipInfo> itemDictionary, MasterToolWithRelationshipInfo lastItem)
    {
      MasterToolWithRelationshipInfo currentItem;
      int? currentKey = mWcfMasterToolGetter.ExtractIdFromDataReader(dr);
      // Same lookup rule as the kit template extractor, applied to rows of the parents query.
      if (lastItem?.MasterTool.Id != currentKey)
      {
        currentItem = itemDictionary[currentKey.Value];
      }
      else
      {
        currentItem = lastItem;
      }

      WcfMasterToolParentChild kitParent = mWcfMasterToolParentChildGetter_Parents.ExtractFromDataReader(dr);
      // A null result leaves KitParents unchanged.
      if (kitParent != null)
        currentItem.KitParents.Add(kitParent);

      return currentItem;
    }
  }
}
