namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// A problem found in one entry of a foam file: what it is, the line it is on, and any detail.
    /// </summary>
    public class FoamFileParseCondition
    {
        public FoamFileParseCondition(FoamFileParseConditionTypes type, int lineNumber, string extraInfo, string lineText)
        {
            Type = type;
            LineNumber = lineNumber;
            ExtraInfo = extraInfo;
            LineText = lineText;
        }

        public FoamFileParseConditionTypes Type { get; }
        public int LineNumber { get; }
        public string ExtraInfo { get; }
        public string LineText { get; }

        /// <summary>
        /// One line for the user, e.g. "Line 12: DuplicatePositionCode S-4 not unique: A,B".
        /// </summary>
        public string DisplayString()
        {
            var text = $"Line {LineNumber}: {Type}";
            if (!string.IsNullOrEmpty(ExtraInfo))
                text += " " + ExtraInfo;
            if (!string.IsNullOrEmpty(LineText))
                text += " [" + LineText + "]";
            return text;
        }
    }
}
