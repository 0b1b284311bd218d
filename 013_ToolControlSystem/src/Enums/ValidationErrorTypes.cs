namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(LocalizedEnumConverter))]
    public enum ValidationErrorTypes
    {
        /// <summary>
        /// Starts at 1 and later members follow implicitly; append new kinds at the end to keep
        /// stored values.
        /// </summary>
        NotUnique = 1,
        FieldCannotBeBlank,
        Invalid,
        CustomTextNotIdentical,
        ExceedsMaxLength,
        BadgesCannotMatch,
        ChangeProhibited,
        MustBeIntegerValue,
        DomainNotApproved,
        CannotBeNegative,
        UserNotAuthorized,
        NotLicensed,
        NotFound,
        /// <summary>
        /// Reported when deletion is refused because the item is referenced elsewhere.
        /// </summary>
        InUse,  // used to indicate an item cannot be deleted because it is referenced elsewhere
        OutOfSync,
        ItemLimitExceeded,
        NotOnAllowedList,
        LessThanMinLength,
        ItemHasActiveAssociations,
    }//enum
}//namespace
