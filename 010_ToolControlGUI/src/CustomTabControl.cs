using System.Windows.Controls;

namespace ToolControlGUI
{
    /// <summary>
    /// The tab control of the main windows.
    /// </summary>
    public class CustomTabControl : TabControl
    {
    }
}
