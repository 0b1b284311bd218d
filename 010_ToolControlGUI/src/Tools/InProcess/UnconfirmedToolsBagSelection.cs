namespace ToolControlGUI.Tools.InProcess
{
    /// <summary>
    /// What to do with tools of a tracking bag that were not confirmed.
    /// </summary>
    public enum UnconfirmedToolsBagSelection
    {
        Leave,
        MissingSetStatus,
        Cancel
    }
}
