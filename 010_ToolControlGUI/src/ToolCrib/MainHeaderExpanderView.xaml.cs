using GuiShared;
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem.Enums;
using ToolControlGUI.Shared;

namespace ToolControlGUI.ToolCrib
{
    public class MainHeaderExpanderView : UserControl, IDeviceMainControl
    {
        private bool _contentLoaded;

        public MainHeaderExpanderView(IDisplayManagerInfo info)
        {
            DisplayLanguage = info.SelectedLanguage;
            DataContext = info;
            InitializeComponent();
        }

        public Languages DisplayLanguage { get; }

        [GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            Application.LoadComponent(this, new System.Uri("/ToolControlGUI;component/toolcrib/mainheaderexpanderview.xaml", System.UriKind.Relative));
        }
    }
}
