using System.Windows;
using System.Windows.Controls;

namespace ToolControlGUI.Shared.Devices
{
	/// <summary>
	/// Interaction logic for FoamFileConfirmView.xaml
	/// </summary>
	public partial class FoamFileConfirmView : UserControl
	{
		public FoamFileConfirmView()
		{
			// Loads the XAML-declared content; this view has no code-behind logic.
			this.InitializeComponent();
		}
	}
}
