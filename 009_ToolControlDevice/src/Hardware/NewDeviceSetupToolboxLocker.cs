/*
 * Runs first-time setup of a device as a chain of overlays, each callback starting the next step.
 * The user picks either entering a new serial number or importing legacy data. Import reads the
 * legacy files from the folder of the picked file, validates the serial number and asks the user
 * to confirm it. It then stores the serial number, makes the first employee current, copies some
 * box parameters and imports training data. An optical toolbox first brings up its hardware to
 * read the camera fid spacing, with options to retry, continue without calibration data or shut
 * down. An RFID cabinet imports at once, and other location types throw.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using Common;
using Database;
using Database.Update;
using MigrationLegacy;
using MigrationLegacy.LegacyClasses;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlDevice.Hardware.Locker;
using ToolControlDevice.Hardware.RotaryTambour;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlGUI;
using ToolControlGUI.Shared.FileManagement;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;
using GuiShared.Device.Hardware.Interfaces;
using GuiShared;
using GuiShared.Device.NewDeviceSetup;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware
{
    public partial class NewDeviceSetupToolboxLocker : AbstractNewDeviceSetupDb
    {
        /// <summary>
        /// Kept with its concrete AbstractDeviceInfo type for the calls that take it:
        /// SetCurrentEmployee, the hardware factory and both importers.
        /// </summary>
        private AbstractDeviceInfo mMediator;
        /// <summary>
        /// Set in CreateToolboxHardware; it stays null unless the optical toolbox import path
        /// reaches that step.
        /// </summary>
        private IMainHwInterface mToolboxHardware;
        /// <summary>
        /// These two fields carry the import data across the hardware initialization, which runs
        /// through callbacks between ImportLegacyData and FinishToolboxLegacyImport.
        /// </summary>
        private LegacyData mToolboxLegacyData;
        private string mImportDataPath;

        public NewDeviceSetupToolboxLocker(AbstractDeviceInfo mediator)
           : base(mediator, new NewDeviceSetupFrameworkBuilder(mediator))
        {
            mMediator = mediator;
        }

        protected override void PromptUserToStartNewDeviceProcess()
        {
            // The answer is true for the first button (New) and false for Import.
            new DialogOverlayVM(GUIStrings.MissingDeviceSerialNumberStartupPrompt + " " + GUIStrings.SelectOptionPrompt,
                mInfo, OnDeviceNewOrImportResponse, GUIStrings.New, GUIStrings.Import).Launch();
        }

        private void OnDeviceNewOrImportResponse(bool answer)
        {
            Log.Write("User selected " + (answer ? "new" : "import"));
            if (answer) {
                PromptUserToEnterNewSerialNumber();
            }
            else {
                // Only the directory of the picked file is used later, so the file just marks the
                // import folder.
                new FilePickerOverlayVM(GUIStrings.Select + ": " + GUIStrings.Data, FilePickerTypes.LegacyDeviceImportData, true,
                    OnImportDataSelected, mMediator, "sn.bin").Launch();
            }
        }

        /// <summary>
        /// No file picked goes back to the new-or-import choice; a failed check shows its error and
        /// then goes back too.
        /// </summary>
        private void OnImportDataSelected(string selectedFile)
        {
            if (string.IsNullOrEmpty(selectedFile))
            {
                PromptUserToStartNewDeviceProcess();
                return;
            }

            // Any exception from the pre-check is shown in an error overlay, which then returns to
            // the new-or-import prompt.
            ExceptionHelper.ExceptionHandlerErrorCallback(ConditionLocations.ImportLegacyDataSetup,
                error => new ErrorMessageOverlayVM(error, mInfo, PromptUserToStartNewDeviceProcess).Launch(),
                () => ImportLegacyDataPreCheck(selectedFile));
        }

        /// <summary>
        /// The serial number may already be stored, so the device does not go on: after a failed
        /// (true) or abandoned (false) import it shuts down.
        /// </summary>
        private void ImportLegacyDataFailureRecovery(bool importFailed)
        {
            Log.Write(Log.Type.Error, "Legacy data import " + (importFailed ? "failed" : "abandoned"));
            Shutdown(importFailed ? "Legacy data import failed" : "Legacy data import abandoned");
        }

        private void ImportLegacyDataPreCheck(string selectedFile)
        {
            //select the serial number file
            var importDirectoryPath = Path.GetDirectoryName(selectedFile);

            //read the files
            var legacyDataToInsert = Serializer.ReadFromFiles(importDirectoryPath);
            var serialNumber = legacyDataToInsert.SerialNumber;

            //validate
            ValidateSerialNumber(serialNumber, ConditionLocations.ImportLegacyDataSetup);

            Log.Write("Extracted serial number " + serialNumber + " from legacy import data. Asking user for confirm.");
            //get the serial number data and get user confirmation
            var serialNumberData = SerialNumberValidator.GetDeviceInfoFromSerialNumber(serialNumber);
            // The lambda captures the folder and the parsed data, so the confirm callback gets
            // them without extra fields.
            new DialogOverlayVM(GUIStrings.Confirm + ": " + GUIStrings.Import + ":\n" + serialNumber + "\n"
                + serialNumberData.DefaultDescription, mInfo, ((x) => OnLegacyImportDataConfirmResponse(x, importDirectoryPath, legacyDataToInsert))).Launch();
        }

        private void OnLegacyImportDataConfirmResponse(bool confirmed, string importPath, LegacyData legacyDataToInsert)
        {
            Log.Write(string.Format("User selected {0}", confirmed));
            // Declining stores nothing and goes back to the new-or-import choice.
            if (!confirmed) {
                PromptUserToStartNewDeviceProcess();
                return;
            }

            // If the import fails, the recovery callback receives importFailed true and shuts the
            // device down.
            new PleaseWaitVM(() => ImportLegacyData(importPath, legacyDataToInsert),
                GUIStrings.Importing, mInfo, ConditionLocations.ImportLegacyData, null, true, ()=>ImportLegacyDataFailureRecovery(true))
                .Launch();
        }

        private void ImportLegacyData(string importPath, LegacyData legacyData)
        {
            //assign the device serial number
            StoreNewSerialNumber(legacyData.SerialNumber);
            mInfo.PostSerialNumberValidateInitLoad();

            //set the user information
            WcfEmployee user; 
            // The connection is closed before the employee is set; First() throws if the employee
            // list is empty.
            using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                conn.Open();
                user = new EmployeeDb(conn, false).GetListOfAll().First();
            }
            mMediator.SetCurrentEmployee(user);

            ImportLegacyParameters(legacyData);

            string statusResult;
            // An optical toolbox defers its training import until the hardware has been brought
            // up; an RFID cabinet imports at once.
            if (mInfo.DeviceLocation.LocationType == LocationTypes.OpticalToolBox)
            {
                mToolboxLegacyData = legacyData;
                mImportDataPath = importPath;
                // CreateToolboxHardware runs as this message's callback.
                new MessageOverlayVM(GUIStrings.HardwareInitRequiredForImport, mInfo, CreateToolboxHardware, 5).Launch();
            } 
            else if (mInfo.DeviceLocation.LocationType == LocationTypes.RfidCabinet)
            {
                statusResult = LegacyToolImporter.ImportTrainingData(legacyData, mMediator);
                ShowLegacyImportDataResults(statusResult);
            }
            else {
                throw new NotImplementedException(String.Format("Device type {0} not implemented", mInfo.DeviceLocation.LocationType));
            }
        }

        private void ImportLegacyParameters(LegacyData legacyData)
        {
            // Each parameter has its own try, so one failed update does not block the others; the
            // outer try covers opening the connection. Failures are only logged, and the import
            // goes on.
            try
            {
                Log.Write("Attempting import of legacy parameters");
                if (legacyData.BoxParameters != null)
                {
                    using (var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString))
                    {
                        conn.Open();
                        var deviceParamDb = new DeviceParametersDb(conn);

                        // A null value means the legacy data lacks it, and the stored parameter is
                        // left unchanged.
                        if (legacyData.BoxParameters.LockDelayCount != null)
                        {
                            try
                            {
                                deviceParamDb.UpdateSingleParameter(ParameterNamesDevice.LockDelayCount, null, null,
                                legacyData.BoxParameters.LockDelayCount);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                            }
                        }

                        if (legacyData.BoxParameters.UnlockDelayCount != null)
                        {
                            try
                            {
                                deviceParamDb.UpdateSingleParameter(ParameterNamesDevice.UnlockDelayCount, null, null,
                                legacyData.BoxParameters.UnlockDelayCount);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                            }
                        }

                        if (legacyData.BoxParameters.RfidReadTimeMilliSecs != null)
                        {
                            try
                            {
                                deviceParamDb.UpdateSingleParameter(ParameterNamesDevice.RfidReadTimeMilliSecs, null, null,
                                legacyData.BoxParameters.RfidReadTimeMilliSecs);
                            }
                            catch (Exception ex)
                            {
                                Log.Write(ex);
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                Log.Write(ex);
            }
        }

        private void ShowLegacyImportDataResults(string statusResult)
        {
            // Dismissing the results publishes a window reinitialize request so the UI reloads
            // with the new device.
            new MessageOverlayVM(statusResult, mInfo,
                () => { mInfo.EventManager.GetEvent<WindowReinitializeRequestEvent>().Publish(new ReinitCustomInfo()); }
            ).Launch();
        }

        private void CreateToolboxHardware()
        {
            // Device parameters are filled from the stored serial number before the factory reads
            // their HardwareConfig.
            AbstractDeviceInitializer.AssignDeviceInfoFromSerialNumber(mInfo.Device.SerialNumber,
                mInfo.DeviceParameters);

            // No test mode is passed, so isTestMode takes its default of false.
            mToolboxHardware = DeviceHardwareFactory.GetMainHwInterface(mMediator, mInfo.DeviceParameters);

            //initialzie it
            StartInitializeToolboxHardware();
        }

        private void StartInitializeToolboxHardware()
        {
            // Initialization reports through the callback; a retry calls it again on the same
            // driver instance.
            mToolboxHardware.Initialize(OnToolboxHardwareInitialized);
        }

        private void OnToolboxHardwareInitialized(ConditionInfo result)
        {
            if (result.Condition == ConditionCodes.Success)
            {
                // Takes FidSpacingInPixels for each drawer from calibration set index 0. The
                // hardware is shut down right after, since it was brought up only to read this
                // data.
                float[] pixelsPerFidSpacing = ((ToolboxHardware)mToolboxHardware).HardwareLayer.CameraCalibrationDataSet[0].DrawerCalData.Select((x) => x.FidSpacingInPixels).ToArray();
                List<float> pixelsPerFidSpacingData = pixelsPerFidSpacing.ToList();
                mToolboxHardware.Shutdown(false, false, null);
                
                new PleaseWaitVM(() => FinishToolboxLegacyImport(pixelsPerFidSpacingData),
                GUIStrings.Importing, mInfo, ConditionLocations.ImportLegacyDataToolboxHardware, null, true, () => ImportLegacyDataFailureRecovery(true))
                .Launch();
            }
            else if (result.Condition == ConditionCodes.Drawer1CameraCalFailure
                        || result.Condition == ConditionCodes.Drawer0CameraCalFailure
                        || result.Condition == ConditionCodes.AllCameraCalFailure)
            {
                new MessageOverlayVM(GUIStrings.LegacyImportCameraCalError, mInfo,
                    () => OnInitFailureContinueOrShutdownSelected(true)).Launch();
                return; 
            }
            else {
                // Any other failure shows its error, and then the retry-or-cancel choice.
                new ErrorMessageOverlayVM(result, mInfo, ShowUserInitFailureOptions).Launch();
            }
        }

        private void ShowUserInitFailureOptions()
        {
            new DialogOverlayVM(GUIStrings.LegacyImportHardwareErrorPrompt, mInfo,
                OnInitFailureOptionSelected, GUIStrings.Retry, GUIStrings.Cancel).Launch();
        }

        private void OnInitFailureOptionSelected(bool retrySelected)
        {
            Log.Write("User selected " + (retrySelected ? "retry" : "give up"));
            if (retrySelected)
            {
                StartInitializeToolboxHardware();
            }
            else {
                // Cancelling retry offers one more choice: import without hardware data, or shut
                // down.
                new DialogOverlayVM(GUIStrings.ContinueLegacyImportOrShutdownAfterError,
                    mInfo, OnInitFailureContinueOrShutdownSelected,
                    GUIStrings.Continue + " " + GUIStrings.Import, GUIStrings.Shutdown).Launch();
            }
        }

        private void OnInitFailureContinueOrShutdownSelected(bool continueImport)
        {
            Log.Write("User selected " + (continueImport ? "continue import" : "shut down"));
            if (continueImport)
            {
                // A null list tells the training importer that no fid spacing data is available.
                new PleaseWaitVM(() => FinishToolboxLegacyImport(null),
                GUIStrings.Importing, mInfo, ConditionLocations.ImportLegacyDataToolboxBasicSetup, null, true, () => ImportLegacyDataFailureRecovery(true))
                .Launch();
            }
            else
            {
                // The toolbox hardware is shut down before the device itself.
                mToolboxHardware.Shutdown(false, false, null);
                ImportLegacyDataFailureRecovery(false);
            }
        }

        private void FinishToolboxLegacyImport(List<float> pixelsPerFidSpacingData)
        {
            // The foam and drawer image folders are expected as subfolders of the import folder.
            string statusResult = LegacyTrainingImporter.ImportTrainingData(mToolboxLegacyData, pixelsPerFidSpacingData, mMediator
                , Path.Combine(mImportDataPath, "AlignedFoamFiles"), Path.Combine(mImportDataPath, "UnalignedFoamFiles"), Path.Combine(mImportDataPath, "DrawerImages")
                , true);

            ShowLegacyImportDataResults(statusResult);
        }

    }
}
