namespace ToolControlOperations
{
    /// <summary>
    /// Win32 results of ChangeDisplaySettingsEx.
    /// </summary>
    internal enum DISP_CHANGE : int
    {
        Successful = 0,
        Restart = 1,
        Failed = -1,
        BadMode = -2,
        NotUpdated = -3,
        BadFlags = -4,
        BadParam = -5,
        BadDualView = -6
    }
}
