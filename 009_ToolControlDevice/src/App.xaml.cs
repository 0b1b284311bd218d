using System;
using System.Threading;
using System.Windows;
using Common;
using Common.EventAggregator.Events;
using GuiShared;
using ToolControlSystem.Enums;
using static GuiShared.Events;

namespace ToolControlDevice
{
    /// <summary>
    /// Start of the device application: initializer, Mediator, main window, then
    /// Mediator.Initialize. A reinitialize request closes the window and starts over with the same
    /// program mutex.
    /// </summary>
    public partial class App : Application
    {
        private DeviceHardwareTypes mExpectedHardwareType = DeviceHardwareTypes.Toolbox;
        private Mediator mMediator;
        private MainWindow mMainWindow;
        private Mutex mProgramMutex;

        /// <summary>
        /// The optional first argument names the hardware type expected while the device has no
        /// serial number yet (e.g. EmulatorToolbox); the serial number decides afterwards.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new App();
            if (args.Length > 0 && Enum.TryParse(args[0], true, out DeviceHardwareTypes hardwareType))
            {
                app.mExpectedHardwareType = hardwareType;
            }

            app.InitializeComponent();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            StartDevice(false);
        }

        private void StartDevice(bool isReinit)
        {
            var results = new DeviceInitializer().Initialize(mExpectedHardwareType, isReinit, mProgramMutex);
            mProgramMutex = results.ProgramMutex;

            mMediator = new Mediator(results);
            mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            mMainWindow = new MainWindow(mMediator);
            mMainWindow.Closed += OnMainWindowClosed;
            MainWindow = mMainWindow;
            mMainWindow.Show();

            mMediator.Initialize();
        }

        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            Log.Write($"Reinitializing the device application (hard: {info?.IsHardReinit})");
            StopDevice();
            StartDevice(true);
        }

        /// <summary>
        /// Closing the window (not for a reinitialize) ends the application.
        /// </summary>
        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            StopDevice();
            Shutdown();
        }

        private void StopDevice()
        {
            if (mMainWindow != null)
            {
                mMainWindow.Closed -= OnMainWindowClosed;
                mMainWindow.Close();
                mMainWindow = null;
            }

            if (mMediator != null)
            {
                mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
                mMediator.Dispose();
                mMediator = null;
            }
        }

        protected override void OnExit(ExitEventArgs e)
        {
            StopDevice();
            mProgramMutex?.Dispose();
            base.OnExit(e);
        }
    }
}
