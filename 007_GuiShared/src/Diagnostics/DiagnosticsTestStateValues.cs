/*
 * Lists the states a diagnostics test can be in or finish with.
 */
namespace GuiShared.Diagnostics
{
    public enum DiagnosticsTestStateValues { Idle, Running, Success, Failed, Warning, InfoOnly }
}
