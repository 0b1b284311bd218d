/*
 * Code-behind for the categories main editor view; its only logic is loading the XAML-defined
 * layout in the constructor.
 */
using System.Windows;
using System.Windows.Controls;

using Common;
using GuiShared;
using GuiShared.ViewModels;

using ToolControlGUI.AdminClient;

using ToolControlSystem;
using ToolControlSystem.LocalizedText;

using Database;
using Database.Update;
using Database.Getters;

namespace ToolControlGUI.MasterTools.Categories
{
	/// <summary>
	/// Interaction logic for CategoriesMainEditorView.xaml
	/// </summary>
	public partial class CategoriesMainEditorView : UserControl
	{
		public CategoriesMainEditorView()
		{
			InitializeComponent();
		}
	}
}
