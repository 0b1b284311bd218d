using System;
using System.ComponentModel;
using System.Windows;
using Common;
using Common.EventAggregator.Events;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.Shared.SelectorButtons;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using static GuiShared.Events;

namespace AdminClient
{
    /// <summary>
    /// Start of the admin client: Initializer (preferences, service selection, mutex), the main
    /// window over the Mediator, then Mediator.Initialize (connect, log in, sync). A reinitialize
    /// request closes the window and starts over with the service selector shown.
    /// </summary>
    public partial class App : Application
    {
        private bool mForceServiceSelector;
        private AdminServiceConnectionInfo mServiceOverride;
        private Mediator mMediator;
        private AdminMainWindow mMainWindow;

        /// <summary>
        /// -config shows the service selector even when only one service is known; -service
        /// HOST[:PORT] connects to that service without the selector.
        /// </summary>
        [STAThread]
        public static void Main(string[] args)
        {
            var app = new App();
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].Equals("-config", StringComparison.OrdinalIgnoreCase))
                {
                    app.mForceServiceSelector = true;
                }
                else if (args[i].Equals("-service", StringComparison.OrdinalIgnoreCase) && i + 1 < args.Length)
                {
                    string[] hostPort = args[++i].Split(':');
                    int port = hostPort.Length > 1 ? int.Parse(hostPort[1]) : ServiceSelectorVM.DefaultAdminPort;
                    app.mServiceOverride = new AdminServiceConnectionInfo(new ServiceConnectionParameters(hostPort[0], port, false, null, null));
                }
            }

            app.InitializeComponent();
            app.Run();
        }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            StartAdminClient(mForceServiceSelector, mServiceOverride);
        }

        private void StartAdminClient(bool forceServiceSelector, AdminServiceConnectionInfo serviceOverride)
        {
            ThreadHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.AdminClientMainWindow_CreateMediator,
                () => mMediator = new Initializer().Initialize(forceServiceSelector, serviceOverride));
            // Null when no service was chosen (Initialize has already asked for shutdown) or when
            // start-up failed.
            if (mMediator == null)
            {
                Shutdown();
                return;
            }

            mMediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Subscribe(OnWindowReinitializeRequested, ThreadOption.UIThread, true);

            mMainWindow = new AdminMainWindow(mMediator);
            mMainWindow.Closing += OnMainWindowClosing;
            mMainWindow.Closed += OnMainWindowClosed;
            MainWindow = mMainWindow;
            mMainWindow.Show();

            ThreadHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.AdminClientInitialization, mMediator.Initialize);
        }

        /// <summary>
        /// Published when the user chooses to select another service connection after a failed
        /// start or log in.
        /// </summary>
        private void OnWindowReinitializeRequested(ReinitCustomInfo info)
        {
            Log.Write("Reinitializing the admin client to select the service connection");
            StopAdminClient();
            StartAdminClient(true, null);
        }

        /// <summary>
        /// Unsaved changes on the selected tab hold the close until the user chooses to discard
        /// them.
        /// </summary>
        private void OnMainWindowClosing(object sender, CancelEventArgs e)
        {
            ThreadHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.AdminClient_OnWindowClosing, () =>
            {
                if (mMainWindow.MainControl.HasUnsavedChanges())
                {
                    e.Cancel = true;
                    DialogOverlayVMFactory.Create(DialogOverlayOptions.SaveChangesPrompt, mMediator, discard =>
                    {
                        if (discard)
                        {
                            ThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(() =>
                            {
                                mMainWindow.Closing -= OnMainWindowClosing;
                                mMainWindow.Close();
                            });
                        }
                    }).Launch();
                }
            });
        }

        private void OnMainWindowClosed(object sender, EventArgs e)
        {
            StopAdminClient();
            Shutdown();
        }

        private void StopAdminClient()
        {
            if (mMainWindow != null)
            {
                mMainWindow.Closing -= OnMainWindowClosing;
                mMainWindow.Closed -= OnMainWindowClosed;
                mMainWindow.Close();
                mMainWindow = null;
            }

            if (mMediator != null)
            {
                Mediator mediator = mMediator;
                mMediator = null;
                ThreadHelper.ExceptionDisplayHandlerMessageBox(ConditionLocations.AdminClient_DisposeMediator, () =>
                {
                    mediator.EventManager.GetEvent<WindowReinitializeRequestEvent>().Unsubscribe(OnWindowReinitializeRequested);
                    mediator.Dispose();
                    // Released so that the next start can take the mutex of the same service again.
                    mediator.ProgramMutex?.Dispose();
                });
            }
        }
    }
}
