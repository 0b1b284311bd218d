using System.Windows.Controls;

namespace ToolControlGUI.Locations.WorkLocations
{
    /// <summary>
    /// View of an AbstractWorkLocationSelectorVM (work location, location template picker): a button per choice, up and home.
    /// </summary>
    public partial class WorkLocationSelectorView : UserControl
    {
        public WorkLocationSelectorView()
        {
            InitializeComponent();
        }
    }
}
