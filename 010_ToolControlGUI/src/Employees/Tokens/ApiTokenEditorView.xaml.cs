/*
 * Code-behind for the API token editor control; as shown, its constructor only loads the layout
 * declared in its paired XAML through InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using GuiShared.ViewModels;
using ToolControlSystem.DisplayClasses;
using Database.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Database;
using Database.Update;
using GuiShared;
using Common;
using ToolControlOperations;

namespace ToolControlGUI.Employees.Tokens
{
    public partial class ApiTokenEditorView : UserControl
    {
        public ApiTokenEditorView()
        {
            InitializeComponent();
        }
    }
}
