/*
 * Defines the grid's first column, headed with the localized Name text, whose cells are drawn
 * through a ProfileNameTemplateSelector template column instead of a plain bound column.
 */
using System.Windows.Controls;
using System.Windows.Data;
using ToolControlGUI.WpfResources;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Locations.Profiles
{
    public class ProfilesNameColumnInfo : CustomColumnInfo
    {
        public ProfilesNameColumnInfo() :
            base(GUIStrings.Name, string.Empty, true, BindingMode.OneTime)
        {
        }

        public override DataGridColumn ConstructColumn()
        {
            return new DataGridTemplateColumn()
            {
                Header = Header,
                CellTemplateSelector = new ProfileNameTemplateSelector()
            };
        }
    }
}
