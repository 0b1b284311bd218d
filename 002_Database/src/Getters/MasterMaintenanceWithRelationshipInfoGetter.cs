/*
 * Loads master maintenance records, each with a flag that says whether any tool maintenance refers
 * to it. Table, key, ID and ordering members all defer to a master maintenance getter, which is
 * joined to a tool maintenance getter on MasterMaintenanceID. GetJoinedGetters creates both
 * getters, so every member that reads them depends on that method having run first. Rows arrive
 * sorted by master maintenance ID and are folded into one item per ID.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Database.DataObjects;

namespace Database.Getters
{
  public class MasterMaintenanceWithRelationshipInfoGetter : AbstractGetter<MasterMaintenanceWithRelationshipInfo>
  {
    private WcfMasterMaintenanceGetter mWcfMasterMaintenanceGetter;
    private WcfToolMaintenanceGetter mWcfToolMaintenanceGetter;
    protected override List<string> ColumnNames { get; } = new List<string>();
    
    public MasterMaintenanceWithRelationshipInfoGetter(DbConnection dbConnection) : base(dbConnection) {}

    public override string Table => mWcfMasterMaintenanceGetter.Table;

    protected override string LocalAlias => "mmwr";

    protected override string TableWithAlias => Table + " AS " + mWcfMasterMaintenanceGetter.Alias;

    internal override string PrimaryKey => mWcfMasterMaintenanceGetter.PrimaryKey;

    internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(int key)
      => mWcfMasterMaintenanceGetter.GetPrimaryKeyFilters(key);

    public override int GetMaxId() => mWcfMasterMaintenanceGetter.GetMaxId();
    public override int GetNextAvailableLocalId() => mWcfMasterMaintenanceGetter.GetNextAvailableLocalId();

    protected override List<IQueryBuilder> GetJoinedGetters()
    {
      mWcfMasterMaintenanceGetter = new WcfMasterMaintenanceGetter(mDbConnection, Alias);
      // The tool maintenance getter is built second because its join condition needs the alias of
      // the master maintenance getter.
      mWcfToolMaintenanceGetter = new WcfToolMaintenanceGetter(mDbConnection, Alias, "MasterMaintenanceID = " + mWcfMasterMaintenanceGetter.Alias + ".ID");

      return new List<IQueryBuilder> { mWcfMasterMaintenanceGetter, mWcfToolMaintenanceGetter };
    }

    protected override string OrderBy => "ORDER BY " + mWcfMasterMaintenanceGetter.Alias + "_ID";

    protected override bool SingleItemRequiresMutipleReads => true;

    public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(DbDataReader dr)
      => throw new System.NotSupportedException();

    public override MasterMaintenanceWithRelationshipInfo ExtractFromDataReader(
      DbDataReader dr, List<MasterMaintenanceWithRelationshipInfo> items, MasterMaintenanceWithRelationshipInfo lastItem)
    {
      MasterMaintenanceWithRelationshipInfo currentItem;
      // A new item starts only when the row's ID differs from the previous item's. For rows with
      // IDs 5, 5, 7 this creates two items, and the second row for 5 just returns the item already
      // added.
      if (lastItem?.MasterMaintenance.Id != mWcfMasterMaintenanceGetter.ExtractIdFromDataReader(dr))
      {
        // HasMaintenances is decided from the first row of each ID only; later rows for the same
        // ID do not change it.
        currentItem = new MasterMaintenanceWithRelationshipInfo
        {
          MasterMaintenance = mWcfMasterMaintenanceGetter.ExtractFromDataReader(dr),
          HasMaintenances = mWcfToolMaintenanceGetter.ExtractFromDataReader(dr) != null,
        };
        items.Add(currentItem);
      }
      else
      {
        currentItem = lastItem;
      }
      return currentItem;
    }
  }
}
