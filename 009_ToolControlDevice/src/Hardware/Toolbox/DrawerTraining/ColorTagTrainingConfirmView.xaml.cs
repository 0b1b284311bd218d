using System.Windows.Controls;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    /// <summary>
    /// View for ColorTagTrainingConfirmVM (registered in App.xaml).
    /// </summary>
    public partial class ColorTagTrainingConfirmView : UserControl
    {
        public ColorTagTrainingConfirmView()
        {
            InitializeComponent();
        }
    }
}
