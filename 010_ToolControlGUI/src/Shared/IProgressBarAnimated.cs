/*
 * Progress bar timing: the number of milliseconds to show, and a callback for when that time has
 * elapsed.
 */
namespace ToolControlGUI.Shared
{
    public interface IProgressBarAnimated
    {
        double MilliSecsToShow { get; }
        void OnElapsed();
    }
}
