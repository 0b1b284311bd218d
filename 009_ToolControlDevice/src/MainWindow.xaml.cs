using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using GuiShared;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlDevice
{
    /// <summary>
    /// Main window of the device application; its data context is the Mediator.
    /// </summary>
    public partial class MainWindow : Window, IDeviceMainWindow
    {
        public MainWindow(Mediator mediator)
        {
            mMediator = mediator;
            InitializeComponentDisplay();
            SetDataContext(mediator);
            ReplaceMainControl();
        }

        public Mediator mMediator { get; set; }

        /// <summary>
        /// Any touch, click or key on the screen is activity: it postpones the automatic logout.
        /// </summary>
        protected override void OnPreviewMouseDown(MouseButtonEventArgs e)
        {
            AbstractLogoutMonitor.Reset();
            base.OnPreviewMouseDown(e);
        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            AbstractLogoutMonitor.Reset();
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            AbstractLogoutMonitor.Reset();
            base.OnPreviewKeyDown(e);
        }

        public IDeviceMainControl MainControl => MainControlHost.Content as IDeviceMainControl;

        public void InitializeComponentDisplay()
        {
            InitializeComponent();
        }

        public void SetDataContext(object context)
        {
            DataContext = context;
        }

        /// <summary>
        /// The main control shows the hardware state manager through the window's data templates.
        /// </summary>
        public void ReplaceMainControl()
        {
            var mainControl = new DeviceMainControl(mMediator);
            mainControl.SetBinding(ContentProperty, new Binding(nameof(Mediator.HardwareLayer)) { Source = mMediator });
            MainControlHost.Content = mainControl;
        }

        /// <summary>
        /// Hosts the main content in the language the device shows.
        /// </summary>
        private class DeviceMainControl : ContentControl, IDeviceMainControl
        {
            private readonly Mediator mMediator;

            public DeviceMainControl(Mediator mediator)
            {
                mMediator = mediator;
            }

            public Languages DisplayLanguage => mMediator.SelectedLanguage;
        }
    }
}
