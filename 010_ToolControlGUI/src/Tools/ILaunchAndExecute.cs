/*
 * An action with two separate entry points, Launch and Execute.
 */
namespace ToolControlGUI.Tools
{
    public interface ILaunchAndExecute
    {
        void Launch();
        void Execute();
    }
}
