/*
 * Defines a user-defined field attached to a target table as a WCF data contract: its ID, table,
 * data type, name text and delete flag. It also offers public size-limit constants.
 * GetDefaultValue chooses a starting value from the data type, and LogInfo writes every field on
 * one line.
 */
using System;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ToolControlSystem.Wcf
{
    [Serializable, DataContract]
    public class WcfUserDefinedField : ILoggable
    {
        /// <summary>
        /// These limits are public constants for other code to check against. Nothing in this class
        /// enforces them.
        /// </summary>
        public const int MAXIMUM_COLUMN_TITLE_LENGTH = 50;
        public const int MAXIMUM_STRING_VALUE_LENGTH = 255;
        public const int MAXIMUM_USER_DEFINED_FIELDS_PER_TABLE = 20;

        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
		public UserDefinedFieldTargets TargetTable { get; set; }

        [ExcludeFromUpdateTest]
        [DataMember]
		public UserDefinedFieldDataTypes DataType { get; set; }

        [DataMember]
        public WcfCustomText NameText { get; set; }

		[DataMember]
        [ExcludeFromUpdateTest]
		public bool Delete { get; set; }

        /// <summary>
        /// Only Boolean has a non-null default, false. Decimal, Integer, Text and Date all start as
        /// null. Any other DataType throws NotImplementedException carrying the type name, so a new
        /// enum member needs its own case here.
        /// </summary>
        public object GetDefaultValue()
        {
            switch (DataType)
            {
                case UserDefinedFieldDataTypes.Boolean:
                    return false;
                case UserDefinedFieldDataTypes.Decimal:
                case UserDefinedFieldDataTypes.Integer:
                case UserDefinedFieldDataTypes.Text:
                case UserDefinedFieldDataTypes.Date:
                    return null;
                default:
                    throw new NotImplementedException(DataType.ToString());
            }
        }

        #region ILoggable

        public string LogInfo()
        {
            StringBuilder logInfoBuilder = new StringBuilder();

            logInfoBuilder.Append($"{nameof(ID)} = {ID}; ");
            logInfoBuilder.Append($"{nameof(TargetTable)} = {TargetTable}; ");
			logInfoBuilder.Append($"{nameof(DataType)} = {DataType}; ");
			// When NameText is null, the null-conditional gives null and string concatenation
			// treats it as empty, so the output is "NameText = ; ".
			logInfoBuilder.Append("NameText = " + NameText?.LogInfo() + "; ");
			logInfoBuilder.Append($"{nameof(Delete)} = {Delete}; ");

            return logInfoBuilder.ToString();
        }

        #endregion // ILoggable
    }
}
