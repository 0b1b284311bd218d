/*
 * Overlay shell around a class-typed content view model, with a horizontal maximize flag and
 * optional test info.
 */
namespace ToolControlGUI.Shared
{
    public interface IStandardOverlay<T_CONTENT> where T_CONTENT : class
    {
        T_CONTENT ContentVM { get; }
        bool IsHorizontallyMaximized { get; }
        string TestInfo { get; }
        bool DisplayTestInfo { get; }
    }
}
