using System.ComponentModel;
using System.Runtime.Serialization;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlSystem
{
    /// <summary>
    /// One reason an item failed validation: which item, what kind of error, which field and the
    /// value that was refused.
    /// </summary>
    [DataContract]
    public class ValidationError
    {
        [DataMember] public int ItemId { get; set; }
        [DataMember] public ValidationErrorTypes Type { get; set; }
        [DataMember] public FieldTypes Field { get; set; }
        [DataMember] public string ViolationValue { get; set; }
        [DataMember] public string Details { get; set; }
        /// <summary>
        /// For NotUnique: the id of the item that already holds the value.
        /// </summary>
        [DataMember] public int UniqueOwnerId { get; set; }

        public ValidationError(int updatedId, ValidationErrorTypes validationErrorType, FieldTypes fieldId, string updatedField = null, string detailMessage = null)
        {
            ItemId = updatedId;
            Type = validationErrorType;
            Field = fieldId;
            ViolationValue = updatedField;
            Details = detailMessage;
        }

        /// <summary>
        /// The value is already held by the item uniqueOwnerId.
        /// </summary>
        public ValidationError(int itemId, FieldTypes field, int uniqueOwnerId, string violationValue, string details = null)
            : this(itemId, ValidationErrorTypes.NotUnique, field, violationValue, details)
        {
            UniqueOwnerId = uniqueOwnerId;
        }

        /// <summary>
        /// The tag is already held by the object uniqueOwnerId of the kind collisionType.
        /// </summary>
        public ValidationError(int itemId, TagCollisionTypes collisionType, int uniqueOwnerId, string tag)
            : this(itemId, FieldTypes.Tag, uniqueOwnerId, tag, collisionType.ToString())
        {
        }

        public ValidationError()
        {
        }

        /// <summary>
        /// " (Id n)" naming the owner of the value for NotUnique errors, empty otherwise.
        /// </summary>
        public string GetNotUniqueInfoString()
        {
            return Type == ValidationErrorTypes.NotUnique && UniqueOwnerId != 0 ? $" (Id {UniqueOwnerId})" : string.Empty;
        }

        public string TypeAndValueOnlyString()
        {
            return $"{TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(Type)}: {ViolationValue}";
        }

        public string ToDisplayString()
        {
            return $"{TypeDescriptor.GetConverter(typeof(FieldTypes)).ConvertToString(Field)} ({ViolationValue}){GetNotUniqueInfoString()}: "
                + TypeDescriptor.GetConverter(typeof(ValidationErrorTypes)).ConvertToString(Type)
                + (string.IsNullOrEmpty(Details) ? string.Empty : " " + Details);
        }

        public string LogInfo()
        {
            return $"ItemId = {ItemId}; Type = {Type}; Field = {Field}; ViolationValue = {ViolationValue}; UniqueOwnerId = {UniqueOwnerId}; Details = {Details}; ";
        }
    }
}
