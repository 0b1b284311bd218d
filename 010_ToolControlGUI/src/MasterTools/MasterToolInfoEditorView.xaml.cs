/*
 * Code-behind for the master tool info editor view; it only builds the XAML-defined component
 * tree.
 */
using ToolControlGUI.Shared;
using ToolControlSystem.LocalizedText;
using System.Windows.Controls;

namespace ToolControlGUI.MasterTools
{
	public partial class MasterToolInfoEditorView : UserControl
	{
		public MasterToolInfoEditorView()
		{
			InitializeComponent();
		}
	}
}
