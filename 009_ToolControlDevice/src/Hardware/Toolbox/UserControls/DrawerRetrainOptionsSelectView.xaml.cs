using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.UserControls
{
    /// <summary>
    /// View for DrawerRetrainOptionsSelectVM (registered in App.xaml).
    /// </summary>
    public partial class DrawerRetrainOptionsSelectView : UserControl
    {
        public DrawerRetrainOptionsSelectView()
        {
            InitializeComponent();
        }
    }
}
