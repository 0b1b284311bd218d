using System;

namespace ToolControlOperations
{
    /// <summary>
    /// Win32 CDS_* flags of ChangeDisplaySettingsEx.
    /// </summary>
    [Flags]
    internal enum DisplaySettingsFlags : int
    {
        CDS_NONE = 0,
        CDS_UPDATEREGISTRY = 0x00000001,
        CDS_TEST = 0x00000002,
        CDS_FULLSCREEN = 0x00000004,
        CDS_GLOBAL = 0x00000008,
        CDS_RESET = 0x40000000,
    }
}
