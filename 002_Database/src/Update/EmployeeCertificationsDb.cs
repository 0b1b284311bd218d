/*
 * Maintains the links between employees and certifications in EmployeeCertifications, where a
 * WcfIdRelation carries the employee id in Id1 and the certification id in Id2. Links are added
 * one at a time or in bulk, replaced as a whole per employee, or removed per certification.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace Database.Update
{
    public class EmployeeCertificationsDb: IDbUpdater<WcfIdRelation>, IDbUpdaterBulk<WcfIdRelation>
    {
        private readonly DbConnection mDbConnection;

        public EmployeeCertificationsDb(DbConnection dbConnection)
        {
            mDbConnection = dbConnection;
        }

        public void Add(WcfIdRelation employeeCertification)
        {
            using (var command = DalFactory.GetDbCommand(
                @"INSERT INTO EmployeeCertifications (EmployeeId, CertificationId)
            VALUES (@employeeId, @certificationId)",
                mDbConnection))
                {
                    command.Parameters.Add(
                        DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeCertification.Id1));

                    command.Parameters.Add(
                        DalFactory.GetDbParameter("@certificationId", SqlDbType.Int, employeeCertification.Id2));

                    command.ExecuteNonQuery();
                }
        }

        /// <summary>
        /// Builds a two-column table whose column order matches the values added per row, then
        /// bulk-inserts it in one call.
        /// </summary>
        public void Add(List<WcfIdRelation> employeeCertifications)
        {
            using (var employeeCertificationsTable = new DataTable())
            {
                employeeCertificationsTable.Columns.Add("EmployeeId", typeof(int));
                employeeCertificationsTable.Columns.Add("CertificationId", typeof(int));
                for (int i = 0; i < employeeCertifications.Count; i++)
                {
                    employeeCertificationsTable.Rows.Add(employeeCertifications[i].Id1,
                        employeeCertifications[i].Id2);
                }
                DalFactory.BulkInsert(mDbConnection, "EmployeeCertifications",
                    employeeCertificationsTable);
            }
        }

        /// <summary>
        /// Replaces rather than merges: every link for the employee is deleted first, then the
        /// given ids are inserted. Null or an empty list leaves the employee with no
        /// certifications; for example, [3, 5] yields exactly two rows, (employee, 3) and
        /// (employee, 5). Duplicate ids are passed on unchanged.
        /// </summary>
        public void UpdateCertificationsForEmployee(int employeeId, List<int> certificationIds)
        {
            //delete existing certifications
            using (var command = DalFactory.GetDbCommand(
                "DELETE FROM EmployeeCertifications WHERE EmployeeID = @employeeId", mDbConnection))
            {
                command.Parameters.Add(
                    DalFactory.GetDbParameter("@employeeId", SqlDbType.Int, employeeId));
                command.ExecuteNonQuery();
            }

            //add new certifications
            if (certificationIds?.Count > 0)
            {
                Add(certificationIds.Select(cert => new WcfIdRelation() {Id1 = employeeId, Id2 = cert}).ToList());
            }
        }

        /// <summary>
        /// Removes this certification from every employee in one statement.
        /// </summary>
        public void DeleteAllForCertificationId(int certificationId)
        {
            using (var command = DalFactory.GetDbCommand(
                @"DELETE FROM EmployeeCertifications WHERE CertificationId = @certificationId", mDbConnection))
            {
                command.Parameters.Add(
                    DalFactory.GetDbParameter("@certificationId", SqlDbType.Int, certificationId));
                command.ExecuteNonQuery();
            }
        }
    }
}
