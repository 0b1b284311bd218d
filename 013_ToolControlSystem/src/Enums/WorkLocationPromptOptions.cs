namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(WorkLocationPromptOptionsLocalizedEnumConverter))]
    public enum WorkLocationPromptOptions
    {
        /// <summary>
        /// Local-only variants set the low two bits on top of their base, e.g. AlwaysPrompt 0x4 |
        /// 0x3 gives AlwaysPromptLocalOnly 0x7.
        /// </summary>
        WhenAssigned = 0x000,
        WhenAssignedLocalOnly = 0x0003,
        AlwaysPrompt = 0x0004,
        AlwaysPromptLocalOnly = 0x0007,
        /// <summary>
        /// 0x80 shares no bits with the other members, so it is never mistaken for them under a
        /// mask.
        /// </summary>
        NeverPrompt = 0x0080,  // bit value makes it clearly delineated
        Default = 0x81,
        WhenConnectedDevLocIsTemplateAncestor = 0x82,
        WhenTemplateAssignedAndTreeHasAlternatesOrWorkOrder = 0x83,
        WhenTemplateAssignedAndTemplateHasAlternatesOrWorkOrder = 0x84,
        Never = 0x85,
        PreventAboveLocationSelection = 0x86,
        PreventBelowLocationSelection = 0x87,
    }//enum
}//namespace
