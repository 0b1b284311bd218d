/*
 * Code-behind for the token valid-date picker control, which only loads its XAML layout when
 * constructed.
 */
using System.Windows;
using System.Windows.Controls;

using GuiShared;

using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Employees.Tokens
{
    public partial class TokenValidDatePickerView : UserControl
    {
        public TokenValidDatePickerView()
        {
            InitializeComponent();
        }
    }
}
