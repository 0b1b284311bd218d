/*
 * Marks a Return key press as handled in the preview phase, so Enter never reaches the focused
 * control.
 */
using System.Windows;
using System.Windows.Input;
using ToolControlGUI.Tools;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools
{
	public partial class ToolEventHandlers
	{
		public void OnPreviewKeyDownIgnoreEnter(object sender, KeyEventArgs e)
		{
			if (e.Key == Key.Return) e.Handled = true;
		}
	}
}
