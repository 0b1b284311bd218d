using Database.UserDefinedFields;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Database.Getters
{
    public abstract class AbstractGetterWithUdf<T_GET> : AbstractGetter<T_GET>
        where T_GET : class
    {
        #region Constructor
        private readonly UserDefinedFieldTargets mTargetTable;

        protected AbstractGetterWithUdf(DbConnection dbConnection, UserDefinedFieldTargets targetTable, IUserDefinedFieldCacheProvider udfCache, string inheritedAlias, string leftJoinToParent)
            : base(dbConnection, inheritedAlias, leftJoinToParent)
        {
            mTargetTable = targetTable;
            mUdfCache = udfCache;
        }

        #endregion

        #region User Defined Fields

        private List<WcfUserDefinedField> mUserDefinedFields = null;
        protected List<WcfUserDefinedField> UserDefinedFields
        {
            get
            {
                // User defined fields are loaded once per instance, from the shared cache when one
                // was given, otherwise straight from the database.
                if (this.mUserDefinedFields == null)
                {
                    if (this.mUdfCache != null)
                    {
                        this.mUserDefinedFields = this.mUdfCache.GetUserDefinedFieldCache(mTargetTable);
                    }
                    else
                    {
                        this.mUserDefinedFields = new WcfUserDefinedFieldGetter(mDbConnection, null, null).FilterByTargetTable(this.mTargetTable);
                    }
                }
                return this.mUserDefinedFields;
            }
        }

        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        private List<string> mColumnNames = null;

        protected override List<string> ColumnNames
        {
            get
            {
                if (this.mColumnNames == null)
                {
                    // Appends to the list returned by StandardColumnNames itself, then caches it;
                    // this runs once per instance because mColumnNames is set right after.
                    StandardColumnNames.AddRange(this.UserDefinedFields.Select(udf => udf.GetUserDefinedColumnName()));
                    this.mColumnNames = StandardColumnNames;
                }
                return this.mColumnNames;
            }
        }

        protected abstract List<string> StandardColumnNames { get; }
        /// <summary>
        /// Returns one value per field definition in the same order, with null for data types not
        /// handled here; an empty array when no definitions are given.
        /// </summary>
        protected object[] ReadUserDefinedFields(DbDataReader dr, List<WcfUserDefinedField> userDefinedFields)
        {
            if (userDefinedFields == null)
                return new object[0];
            var udfs = new object[userDefinedFields.Count];
            int idx = 0;
            foreach (var udfDefinition in userDefinedFields)
            {
                object nextUdf;
                string columnName = udfDefinition.GetUserDefinedColumnName();
                switch (udfDefinition.DataType)
                {
                    case UserDefinedFieldDataTypes.Integer:
                        nextUdf = this.ReadNullableInt(dr, columnName);
                        break;
                    case UserDefinedFieldDataTypes.Text:
                        nextUdf = this.ReadString(dr, columnName);
                        break;
                    case UserDefinedFieldDataTypes.Boolean:
                        // A NULL boolean is read as false, so the slot is never null for this
                        // type.
                        nextUdf = this.ReadNullableBooleanAsBoolean(dr, columnName);
                        break;
                    case UserDefinedFieldDataTypes.Decimal:
                        nextUdf = this.ReadNullableDecimal(dr, columnName);
                        break;
                    case UserDefinedFieldDataTypes.Date:
                        nextUdf = this.ReadNullableDateTime(dr, columnName);
                        break;
                    default:
                        nextUdf = null;
                        break;
                }
                udfs[idx++] = nextUdf;
            }
            return udfs;
        }
        #endregion
    }
}
