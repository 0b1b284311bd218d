/*
 * Reads LocalFileServers rows into WcfLocalFileServer objects with their id, path and notes.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using ToolControlSystem.Wcf;
using Tuple = System.Tuple;

namespace Database.Getters
{
    public class WcfLocalFileServerGetter : AbstractGetter<WcfLocalFileServer>
    {
        public override string Table { get; } = "LocalFileServers";

        protected override string LocalAlias { get; } = "lfs";

        protected override List<string> ColumnNames { get; } = new List<string>
        {
            "ID",
            "ServerPath",
            "Notes",
        };

        public WcfLocalFileServerGetter(DbConnection dbConnection, string inheritedAlias = null, string leftJoinToParent = null) : base(dbConnection, inheritedAlias, leftJoinToParent) { }

        /// <summary>
        /// A null id gives null. Delete starts as false on every record read here.
        /// </summary>
        public override WcfLocalFileServer ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "Id");
            if (id == null)
                return null;
            return new WcfLocalFileServer
            {
                Id = id.Value,
                Notes = ReadString(dr, "Notes"),
                ServerPath = ReadString(dr, "ServerPath"),
                Delete = false
            };
        }
    }
}
