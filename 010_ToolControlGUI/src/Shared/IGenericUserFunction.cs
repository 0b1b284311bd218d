/*
 * A user function tile with a caption, sub-text, background brush and the command it runs.
 */
using System.Windows.Input;
using System.Windows.Media;

namespace ToolControlGUI.Shared
{
    public interface IGenericUserFunction
    {
        string Caption { get; }
        string SubText { get; }
        Brush BackgroundBrush { get; }
        ICommand SpecialCommand { get; }
    }
}
