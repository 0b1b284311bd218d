/*
 * Reads rows of the MasterTools_Certifications link table as pairs of master tool ID and
 * certification ID. The getter can stand alone or be built with an inherited alias and a join to a
 * parent query. It offers lookups by master tool, by certification, or by every master tool used
 * under one top parent tool.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using ToolControlSystem.Wcf;

namespace Database.Getters
{
  public class MasterTools_CertificationsGetter : AbstractGetter<WcfIdRelation, WcfIdRelation>
  {
    public override string Table { get; } = "MasterTools_Certifications";
    protected override string LocalAlias { get; } = "mc";
    protected override List<string> ColumnNames { get; } = new List<string>
    {
      "MasterToolID", 
      "CertificationID",
    };

    public MasterTools_CertificationsGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) 
      : base(dbConnection, inheritedAlias, leftJoinToParent) {}

    /// <summary>
    /// The key is both columns together, master tool first, then certification.
    /// </summary>
    internal override string PrimaryKey => Alias + "_MasterToolID, " + Alias + "_CertificationID";


    /// <summary>
    /// A null key sends 0 for both IDs instead of failing.
    /// </summary>
    internal override List<Tuple<string, DbParameter>> GetPrimaryKeyFilters(WcfIdRelation key) => new List<Tuple<string, DbParameter>>
    {
      new Tuple<string, DbParameter>(Alias + ".MasterToolID = @masterToolID", DalFactory.GetDbParameter("@masterToolID", SqlDbType.Int, key?.Id1 ?? 0)),
      new Tuple<string, DbParameter>(Alias + ".CertificationID = @certificationID", DalFactory.GetDbParameter("@certificationID", SqlDbType.Int, key?.Id2 ?? 0)),
    };


    public List<WcfIdRelation> FilterByMasterToolId(int includedMasterToolId)
    {
      List<string> filters = new List<string> { Alias + ".MasterToolID = @masterToolId" };
      List<DbParameter> parameters = new List<DbParameter> { DalFactory.GetDbParameter("@masterToolId", SqlDbType.Int, includedMasterToolId) };

      return Get(GetDbQuery(filters), parameters);
    }

    public List<WcfIdRelation> FilterByTopParentTool(WcfTool topParentTool)
    {
      // A null top parent gives an empty list without running a query.
      if (topParentTool == null)
        return new List<WcfIdRelation>(0);

      // The subquery collects the distinct master tool IDs of every tool whose ToolsParentChild
      // row has this top parent. UNION adds the top parent's own master tool ID and drops repeats.
      // For a top parent of master 4 whose children use masters 6 and 6, only relations of masters
      // 4 and 6 come back.
      string join = @"
INNER JOIN
(
	SELECT DISTINCT t.MasterToolID
	FROM Tools t
	INNER JOIN ToolsParentChild tpc ON tpc.ChildId = t.ID AND tpc.TopParentId = @topParentId

	UNION
    
	SELECT @topParentMasterId
) masters ON masters.MasterToolID = " + Alias + ".MasterToolID";

      List<DbParameter> parameters = new List<DbParameter>
      {
        DalFactory.GetDbParameter("@topParentId", SqlDbType.Int, topParentTool.ID),
        DalFactory.GetDbParameter("@topParentMasterId", SqlDbType.Int, topParentTool.MasterToolID),
      };

      return Get(GetDbQuery(filter: null, additionalJoins: join), parameters);
    }

    public List<WcfIdRelation> FilterByCertificationId(int includedCertificationId)
    {
      List<string> filters = new List<string> { Alias + ".CertificationID = @certificationID" };
      List<DbParameter> parameters = new List<DbParameter> { DalFactory.GetDbParameter("@certificationID", SqlDbType.Int, includedCertificationId) };

      return Get(GetDbQuery(filters), parameters);
    }


    public override WcfIdRelation ExtractFromDataReader(DbDataReader dr)
    {
      // A null MasterToolID means the row holds no relation, so null is returned, and
      // CertificationID is read only once a master tool ID is present.
      int? masterToolId = ReadNullableInt(dr, "MasterToolID");
      if (masterToolId == null)
        return null;

      return new WcfIdRelation
      {
        Id1 = masterToolId.Value,
        Id2 = ReadInt(dr, "CertificationID"),
      };
    }
  }
}
