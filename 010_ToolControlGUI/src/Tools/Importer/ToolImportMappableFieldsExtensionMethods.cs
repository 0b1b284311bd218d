/*
 * Answers two yes/no questions about each importable tool field: whether it can stand in for a
 * part number, and whether it can serve as a parent key. Both methods switch over every member of
 * the field enum. Any value they do not list throws NotImplementedException carrying the value's
 * name, so a new enum member must be given a case in both switches.
 */
using Database;
using GuiShared.ViewModels;
using System;
using System.Data.OleDb;
using Common;
using Database.Getters;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using GuiShared.GuiUpdaters;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Tools.Importer
{
    public static class ToolImportMappableFieldsExtensionMethods
    {
        /// <summary>
        /// Only the four identifying text fields and the two user-defined fields return true;
        /// PartNumber itself returns false, as do the structural or numeric fields.
        /// </summary>
        public static bool IsPartNumberAlternate(this ToolImportMappableFields field)
        {
            switch (field)
            {
                case ToolImportMappableFields.CustomerID:
                case ToolImportMappableFields.Tag:
                case ToolImportMappableFields.Description:
                case ToolImportMappableFields.SerialNumber:
                case ToolImportMappableFields.UserDefinedField01:
                case ToolImportMappableFields.UserDefinedField02:
                    return true;

                case ToolImportMappableFields.PartNumber:
                case ToolImportMappableFields.ParentKey:
                case ToolImportMappableFields.Compartment:
                case ToolImportMappableFields.Quantity:
                case ToolImportMappableFields.Location:
                case ToolImportMappableFields.IssueBehavior:
                case ToolImportMappableFields.ParentReference:
                case ToolImportMappableFields.Units:
                    return false;

                // Reached only for an enum value missing from both case lists, for example an
                // integer cast to the enum that names no member.
                default:
                    throw new NotImplementedException(field.ToString());
            }
        }

        /// <summary>
        /// Compared with IsPartNumberAlternate, this also accepts PartNumber and ParentKey but
        /// rejects Description.
        /// </summary>
        public static bool IsValidParentKey(this ToolImportMappableFields field)
        {
            switch (field)
            {
                case ToolImportMappableFields.PartNumber:
                case ToolImportMappableFields.CustomerID:
                case ToolImportMappableFields.Tag:
                case ToolImportMappableFields.ParentKey:
                case ToolImportMappableFields.SerialNumber:
                case ToolImportMappableFields.UserDefinedField01:
                case ToolImportMappableFields.UserDefinedField02:
                    return true;

                case ToolImportMappableFields.Compartment:
                case ToolImportMappableFields.Description:
                case ToolImportMappableFields.Quantity:
                case ToolImportMappableFields.Location:
                case ToolImportMappableFields.IssueBehavior:
                case ToolImportMappableFields.ParentReference:
                case ToolImportMappableFields.Units:
                    return false;

                default:
                    throw new NotImplementedException(field.ToString());
            }
        }
    }
}
