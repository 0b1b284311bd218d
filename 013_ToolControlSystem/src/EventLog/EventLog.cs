using System;

namespace ToolControlSystem.EventLog
{
    /// <summary>
    /// Constants and helpers shared by the event-log builders: the root location that global
    /// events are filed under, and the layout of the Data field.
    /// </summary>
    public static class EventLog
    {
        /// <summary>
        /// Id of the root of the location tree.
        /// </summary>
        public const int ROOT_LOCATION_ID = 1;

        /// <summary>
        /// Size of the Data column of the EventLog table.
        /// </summary>
        public const int DATA_FIELD_MAX_LENGTH = 550;

        /// <summary>
        /// Stands between the old and the new value in Data.
        /// </summary>
        public const string CHANGE_SYMBOL = " -> ";

        /// <summary>
        /// Stands for a value that is not set.
        /// </summary>
        public const string EMPTY_SYMBOL = "<empty>";

        private const string LABEL_SEPARATOR = ": ";

        /// <summary>
        /// "old -> new", a null side written as EMPTY_SYMBOL.
        /// </summary>
        public static string FormatDataFieldForChange(string valueWas, string valueIs)
        {
            return TruncateForDataField((valueWas ?? EMPTY_SYMBOL) + CHANGE_SYMBOL + (valueIs ?? EMPTY_SYMBOL));
        }

        /// <summary>
        /// "label: old -> new".
        /// </summary>
        public static string FormatDataFieldForChangeWithLabel(string label, string valueWas, string valueIs)
        {
            return TruncateForDataField(label + LABEL_SEPARATOR + (valueWas ?? EMPTY_SYMBOL) + CHANGE_SYMBOL + (valueIs ?? EMPTY_SYMBOL));
        }

        /// <summary>
        /// As FormatDataFieldForChangeWithLabel, with the dates written without their time of day.
        /// </summary>
        public static string FormatDataFieldForDateOnlyChangeWithLabel(string label, DateTime? dateWas, DateTime? dateIs)
        {
            return FormatDataFieldForChangeWithLabel(label, dateWas?.ToShortDateString(), dateIs?.ToShortDateString());
        }

        /// <summary>
        /// "label: name".
        /// </summary>
        public static string FormatDataFieldForNameWithLabel(string label, string name)
        {
            return TruncateForDataField(label + LABEL_SEPARATOR + (name ?? EMPTY_SYMBOL));
        }

        /// <summary>
        /// Cuts the text to the size of the Data column; null stays null.
        /// </summary>
        public static string TruncateForDataField(string data)
        {
            return data != null && data.Length > DATA_FIELD_MAX_LENGTH ? data.Substring(0, DATA_FIELD_MAX_LENGTH) : data;
        }
    }
}
