/*
 * Card scanner settings: All is the zero default, SdkDisabled is 1.
 */
namespace ToolControlSystem.Enums
{
    public enum CardScannerConfig
    {
        All,
        SdkDisabled,
    }
}
