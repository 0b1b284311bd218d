/*
 * Starts up the admin client and returns the Mediator that the rest of the program uses.
 * Initialize fixes the working directory, configures file locations and logging, reads preferences
 * and applies their culture, then picks a service either from the override, from a single saved
 * option, or through the selector window. A named mutex per service detects a second instance, and
 * the result is handed to the Mediator rather than acted on here. Initialize returns null when no
 * service is chosen, after asking the application to shut down.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using Common;
using GuiShared;
using ToolControlGUI;
using ToolControlGUI.AdminClient;
using ToolControlGUI.PersonalTools;
using ToolControlGUI.ToolCrib.Signatures;
using ToolControlGUI.Tools.IssuedTools;
using ToolControlSystem;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace AdminClient
{
    public class Initializer
    {
        #region Methods

        public Mediator Initialize(bool configOption, AdminServiceConnectionInfo serviceSelectorOverride)
        {
            //For some reason Directory.GetCurrentDirectory gives the wrong value (I think releated to the fact we were using a fully qualified executable path)
            Directory.SetCurrentDirectory(AppDomain.CurrentDomain.BaseDirectory);
            Exception fileConfigException = null;
            try
            {
                FileTypesLocator.ConfigForAdminClient("test", 1, false);
            }
            catch (Exception e)
            {
                fileConfigException = e;
            }
            // Logging is set up before the configuration error is rethrown, so startup still gets
            // a log directory when FileTypesLocator configuration fails.
            LogExtensions.InitializeLog(new FileTypesLocator(ToolControlSystem.Enums.FileTypes.Log).Directory);
            if (fileConfigException != null)
                throw fileConfigException;
            if (FileTypesLocator.ProgramDataFolderOverride != null)
            {
                Common.Log.Write($"Program data folder override is {FileTypesLocator.ProgramDataFolderOverride}");
            }
            else
            {
                Common.Log.Write($"Using standard program data folder path");
            }

            AdminPreferences preferences = ReadPreferencesFromFile();
            Common.Log.Write(preferences.LogInfo());
            
            // The culture is set before any window is shown, so the selector window already uses
            // the preferred language.
            ThreadHelper.SetGuiCulture(preferences.Language);

            AdminServiceConnectionInfo serviceConnectionOption = serviceSelectorOverride ?? SelectServiceConnection(preferences, configOption);
            // A null option means the user cancelled the selector; callers must handle the null
            // return.
            if (serviceConnectionOption == null)
            {
                Common.Log.Write("No selected service, shutting down");
                ThreadHelper.ShutdownApplication();
                return null;
            }
            if (serviceSelectorOverride != null)
            {
                Common.Log.Write($"Using service (defined by arguments) {serviceConnectionOption.LogInfo()}");
            }
            else
            {
                Common.Log.Write($"Using service {serviceConnectionOption.LogInfo()}");
            }
            // A null mutex does not stop startup; the Mediator receives it and the reaction is
            // left to the loaded window.
            Mutex mutex = AcquireMutex(serviceConnectionOption.ComputerName, serviceConnectionOption.Port);
            if (mutex == null)
            {
                Common.Log.Write("Failed to acquire mutex. We will react to this when the window has loaded");
            }

            // The relative path resolves against the application base directory, because the
            // current directory was set to it at the start.
            bool useLocalUserData = File.Exists(".\\LocalUserData.txt");
            return new Mediator(serviceConnectionOption, preferences, mutex, useLocalUserData ? ApplicationTypes.AdminClientLocalUser : ApplicationTypes.AdminClient);
        }

        private AdminPreferences ReadPreferencesFromFile()
        {
            try
            {
                return AdminPreferencesFileHelper.GetFromFile();
            }
            catch (IOException ioe)
            {
                // IO failures are wrapped in a ToolControlException and stop startup; any other
                // failure is only logged, and default preferences are used.
                throw new ToolControlException(new ConditionInfo(ToolControlSystem.Enums.ConditionCodes.IoExceptionFile, ToolControlSystem.Enums.ConditionLocations.ClientReading, ioe.Message));
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
            return new AdminPreferences();
            
        }

        private AdminServiceConnectionInfo SelectServiceConnection(AdminPreferences preferences, bool forceSelectScreen)
        {
            AdminServiceConnectionInfo serviceConnectionOption;
            // The selector appears when it is forced or when the number of saved options is not
            // exactly one, so both zero and several options show it.
            if (forceSelectScreen || preferences.ServiceOptions.Count != 1)
            {
                Common.Log.Write($"Displaying service selector screen.  Options count {preferences.ServiceOptions.Count}, force select {forceSelectScreen}");
                ServiceSelectorVM selector = new ServiceSelectorVM(preferences.ServiceOptions);
                // ShowDialog returns bool?, and a null result counts as a cancel just like false.
                if (ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread<bool?>(() => new ServiceSelectorWindow { DataContext = selector }.ShowDialog()) ?? false)
                {

                    serviceConnectionOption = selector.SelectedOption;
                }
                else
                {
                    serviceConnectionOption = null;
                }

                // Edits made in the selector are saved even when the dialog was cancelled; a
                // failed save is only logged.
                if (selector.IsChanged)
                {
                    Common.Log.Write($"Saving service selector changes");
                    preferences.ServiceOptions = selector.ServiceOptions.ToList();
                    try
                    {
                        AdminPreferencesFileHelper.SaveToFile(preferences);
                    }
                    catch (Exception ex)
                    {
                        Common.Log.Write(ex);
                    }
                }
            }
            else
            {
                Common.Log.Write("Bypassing service selector screen");
                serviceConnectionOption = preferences.ServiceOptions.First();
            }

            return serviceConnectionOption;
        }

        private Mutex AcquireMutex(string serviceName, int servicePort)
        {
            // Backslashes are replaced because they separate the namespace in kernel object names;
            // for example computer "srv\a" on port 8080 gives "AdminClientsrv_a8080".
            string newMutex = $"AdminClient{serviceName}{servicePort}".Replace("\\", "_");
            try
            {
                Common.Log.Write("Acquiring mutex");
                // The "Local\" prefix limits the mutex to the current session, so only instances
                // in that session for the same service see each other.
                Mutex mutex = new Mutex(false, $"Local\\{newMutex}", out bool createdNew);
                // createdNew is false when another instance already owns the name, and that is
                // reported as null in the same way as a failure.
                return createdNew ? mutex : null;
            }
            catch (Exception ex)
            {
                Common.Log.Write(ex);
            }
            return null;
        }

        #endregion
    }
}
