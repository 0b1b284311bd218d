using System.Windows;
using System.Windows.Controls;
using GuiShared.ViewModels;
using ToolControlSystem.CommandProviders;
using ToolControlSystem.DisplayClasses;
using Database.DisplayClasses;
using GuiShared.Filters;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.ObjectFormatter;
using Database;
using Database.Update;
using GuiShared;
using Common;
using GuiShared.Printing;
using ToolControlOperations;

namespace ToolControlGUI.Employees.Tokens
{
    public partial class ApiTokenEditorView : UserControl
    {
        public ApiTokenEditorView()
        {
            // The code-behind only loads the XAML. This class adds no state or event handling of
            // its own.
            InitializeComponent();
        }
    }
}
