/*
 * Carries the context the change loggers need: the acting employee id and log time stamped on each
 * entry, plus database access for lookups.
 */
using System;
using System.Data.Common;

namespace Database.ChangeLogging
{
	public class LogInfo
	{
		public DbConnectionStringBuilder DbConnectionString { get; }
		public DbConnection DbConnection;

		public int EmployeeId;
		public DateTime LogTime;

		/// <summary>
		/// Only this constructor leaves EmployeeId at zero and LogTime at DateTime's default. Each
		/// constructor sets exactly one of DbConnection and DbConnectionString and leaves the other
		/// null.
		/// </summary>
		public LogInfo(DbConnectionStringBuilder dbConnectionString)
		{
			DbConnection = null;
			DbConnectionString = dbConnectionString;
		}

		public LogInfo(DbConnection dbConnection,int responsibleEmployeeId, DateTime time)
		{
			DbConnection = dbConnection;
			DbConnectionString = null;
			EmployeeId = responsibleEmployeeId;
			LogTime = time;
		}

		public LogInfo(DbConnectionStringBuilder dbConnectionString, int responsibleEmployeeId, DateTime time)
		{
			DbConnection = null;
			DbConnectionString = dbConnectionString;
			EmployeeId = responsibleEmployeeId;
			LogTime = time;
		}
	}
}
