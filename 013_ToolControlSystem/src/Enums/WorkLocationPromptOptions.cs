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
        /// <summary>
        /// The two low bits the local-only members carry; together they make LocalOnly.
        /// </summary>
        PreventAboveLocationSelection = 0x0001,
        PreventBelowLocationSelection = 0x0002,
    }//enum
}//namespace
