/*
 * Defines data contracts for named customizations. The customization carries its payload as an
 * opaque string. A relation record links an owner id to a customization id and type. An update
 * request wraps a customization with delete, set-default and target-id fields. Each class
 * implements LogInfo, and none of them reads SerializedData beyond its length.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCustomization : ILoggable
    {
        /// <summary>
        /// Copies the arguments as given with no validation, and accepts a null ownerId.
        /// </summary>
        public WcfCustomization(int id, string name, CustomizationTypes customType, int? ownerId, string data)
        {
            ID = id;
            Name = name;
            CustomizationType = customType;
            OwnerId = ownerId;
            SerializedData = data;
        }

        public WcfCustomization()
        {
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int ID { get; set; }
        [DataMember]
        public string Name { get; set; }
        [DataMember]
        public CustomizationTypes CustomizationType { get; set; }
        /// <summary>
        /// A null value is logged as SHARED instead of an owner id.
        /// </summary>
        [DataMember]
        [IsDbForeignKey]
        public int? OwnerId { get; set;}
        [DataMember]
        [ExcludeFromStringCleanup]
        public string SerializedData { get; set; }

        /// <summary>
        /// Logs SerializedData only by its length, so the payload content never appears in the log.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(ID)} = {ID}; ");
            sb.Append($"{nameof(Name)} = " +  Name + "; ");
            sb.Append($"{nameof(CustomizationType)} = {CustomizationType}; ");
            if (OwnerId != null)
                sb.Append($"{nameof(OwnerId)} = {OwnerId.Value}; ");
            else
                sb.Append("SHARED; ");
            if (SerializedData != null)
                sb.Append($"{nameof(SerializedData)} Length = {SerializedData.Length}; ");
            return sb.ToString();
        }
    }

    [Serializable]
    [DataContract]
    public class WcfCustomizationRelation : ILoggable
    {
        [DataMember]
        public int OwnerId { get; set; }
        [DataMember]
        public CustomizationTypes Type { get; set; }
        [DataMember]
        public int CustomizationId { get; set; }

        /// <summary>
        /// This constructor is private, so code outside the class must supply owner, customization
        /// and type through the public constructor.
        /// </summary>
        private WcfCustomizationRelation()
        {
        }

        public WcfCustomizationRelation(int ownerId, int customizationId, CustomizationTypes type)
        {
            OwnerId = ownerId;
            CustomizationId = customizationId;
            Type = type;
        }

        public string LogInfo()
        {
            return $"{nameof(OwnerId)}: {OwnerId}; {nameof(Type)}: {Type}; {nameof(CustomizationId)}: {CustomizationId}";
        }
    }

    [DataContract]
    public class WcfCustomizationUpdate : ILoggable
    {
        public WcfCustomizationUpdate()
        {
        }

        [DataMember]
        public WcfCustomization Customization { get; set; }
        [DataMember]
        public bool Delete { get; set; }
        [DataMember]
        public bool IsSetDefault { get; set; }
        [DataMember]
        public int? EmployeeId { get; set; }
        [DataMember]
        public int? LocationId { get; set; }
        [DataMember]
        public System.Collections.Generic.List< int > EmployeeIds { get; set; }
        [DataMember]
        public System.Collections.Generic.List< int > LocationIds { get; set; }

        /// <summary>
        /// Writes the customization summary, or "null customization", on its own line, then the
        /// request fields on the next line.
        /// </summary>
        public string LogInfo()
        {
            var result = new StringBuilder();
            result.AppendLine(Customization?.LogInfo() ?? "null customization");
            // When Delete is set, IsSetDefault, EmployeeId and LocationId are left out of the log
            // even if they hold values.
            if (Delete)
                result.Append($"{nameof(Delete)} = {Delete}; ");
            else
            {
                result.Append($"{ nameof( IsSetDefault ) } = { IsSetDefault }; ");
                if( EmployeeId != null )
                    result.Append( $"{ nameof( EmployeeId ) } = { EmployeeId }; " );
                if( LocationId != null )
                    result.Append( $"{ nameof( LocationId ) } = { LocationId }; " );
            }
            // The id lists are logged only by count and only when non-null, so an empty list shows
            // as len 0 while a null list is omitted.
            if (EmployeeIds != null)
                result.Append($"{ nameof(EmployeeIds) } = len { EmployeeIds.Count }; ");
            if (LocationIds != null)
                result.Append($"{ nameof(LocationIds) } = len { LocationIds.Count }; ");
            return result.ToString();
        }

    }
}
