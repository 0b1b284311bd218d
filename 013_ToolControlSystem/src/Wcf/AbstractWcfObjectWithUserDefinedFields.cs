using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// A record that carries the values of the user-defined fields of its table, in the order of
    /// the field definitions (null where a field has no value).
    /// </summary>
    [Serializable]
    [DataContract]
    [KnownType(typeof(int?))]
    [KnownType(typeof(decimal?))]
    [KnownType(typeof(bool))]
    [KnownType(typeof(DateTime?))]
    public abstract class AbstractWcfObjectWithUserDefinedFields : Common.NotifyPropertyChangedBase, ILoggable
    {
        [DataMember]
        public object[] UserDefinedFields { get; set; } = new object[0];

        /// <summary>
        /// Appends the record's own fields; the user-defined field values follow them in LogInfo.
        /// </summary>
        protected abstract void AddLogInfo(StringBuilder info);

        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            AddLogInfo(info);
            if (UserDefinedFields != null)
            {
                for (int i = 0; i < UserDefinedFields.Length; i++)
                {
                    info.Append($"{nameof(UserDefinedFields)}[{i}] = {UserDefinedFields[i]}; ");
                }
            }
            return info.ToString();
        }
    }
}
