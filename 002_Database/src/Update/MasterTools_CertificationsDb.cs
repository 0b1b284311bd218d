/*
 * Maintains the MasterTools_Certifications link table, where each WcfIdRelation pairs a master
 * tool id (Id1) with a certification id (Id2). Links are added singly or in bulk, replaced as a
 * whole set for one master tool, or removed for one certification.
 */
using System.Collections.Generic;
using System.Linq;
using System.Data.Common;
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using System.Data.SqlClient;

namespace Database.Update
{
    public class MasterTools_CertificationsDb : IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public MasterTools_CertificationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation masterToolCertification)
        {
            using (var command = DalFactory.GetDbCommand(@"INSERT INTO MasterTools_Certifications (MasterToolID, CertificationID)
            VALUES (@masterToolID, @certificationID)", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", System.Data.SqlDbType.Int, masterToolCertification.Id1));
                command.Parameters.Add(DalFactory.GetDbParameter("@certificationID", System.Data.SqlDbType.Int, masterToolCertification.Id2));
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Columns are filled positionally, Id1 into MasterToolID and Id2 into CertificationID.
        /// </summary>
        public void Add(List<WcfIdRelation> masterToolCertifications)
        {
            using (var mastersCertsToAdd = new System.Data.DataTable())
            {
                mastersCertsToAdd.Columns.Add("MasterToolID", typeof(int));
                mastersCertsToAdd.Columns.Add("CertificationID", typeof(int));
                
                for (int i = 0; i < masterToolCertifications.Count; i++)
                {
                    mastersCertsToAdd.Rows.Add(new object[] { masterToolCertifications[i].Id1, masterToolCertifications[i].Id2 });
                }

                DalFactory.BulkInsert(mDbConnection, "MasterTools_Certifications", mastersCertsToAdd);
            }
        }

        /// <summary>
        /// Replaces a master tool's certification set by deleting all its links first, then bulk
        /// inserting the new ids through Add. For example, masterToolId 5 with ids 2 and 7 ends
        /// with exactly the pairs (5,2) and (5,7). A null or empty list leaves the tool with no
        /// certifications.
        /// </summary>
        public void UpdateCertificationsForMasterTool(int masterToolId, List<int> certificationIds)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterTools_Certifications WHERE MasterToolID = @masterToolID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@masterToolID", System.Data.SqlDbType.Int, masterToolId));
                command.ExecuteNonQuery();
            }

            // ?.Count > 0 is false for null, so a null list skips the insert without throwing.
            if (certificationIds?.Count > 0)
            {
                Add(certificationIds.Select(cert => new WcfIdRelation() { Id1 = masterToolId, Id2 = cert }).ToList());
            }
        }

        /// <summary>
        /// Removes the given certification's link to every master tool.
        /// </summary>
        public void DeleteAllForCertificationId(int certificationId)
        {
            using (var command = DalFactory.GetDbCommand(@"DELETE FROM MasterTools_Certifications WHERE CertificationID = @certificationID", mDbConnection))
            {
                command.Parameters.Add(DalFactory.GetDbParameter("@certificationID", System.Data.SqlDbType.Int, certificationId));
                command.ExecuteNonQuery();
            }
        }
    }
}
