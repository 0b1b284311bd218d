/*
 * Runs a toolbox drawer-height reconfiguration as a chain of overlays, and each step starts the
 * next one from its callback. Activate lets the user pick drawer slot heights, and the choice is
 * kept in mSelectedDrawerConfig. Drawers beyond the new count that still hold pockets are found
 * and, after confirmation, their tools are deactivated. The box is then maintenance-locked where
 * supported, the camera hardware is reconfigured and the hardware layer is reinitialized.
 * Cancelling the selection, declining the dialog or a failed configuration all end in OnFinished,
 * which notifies the caller's callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI;
using ToolControlSystem;
using Enums = ToolControlSystem.Enums;
using EventLog = ToolControlSystem.EventLog;
using LocalizedText = ToolControlSystem.LocalizedText;
using Wcf = ToolControlSystem.Wcf;
using OpticalToolBox = ToolControlGUI.OpticalToolBox;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public partial class ConfigurationManagerVM : ToolControlGUI.Shared.AbstractOverlayVM
    {
        private readonly ToolboxHardware mBoxHardware;
        private readonly IDeviceInfo mInfo;

        public string WaitMessage { get; } = LocalizedText.GUIStrings.DrawerHeights + ": " + LocalizedText.GUIStrings.PleaseWait;
        private IEnumerable<int> mSelectedDrawerConfig;
        private readonly Action<object> mCallback;

        public ConfigurationManagerVM(IDeviceInfo info, ToolboxHardware boxHardware, Action<object> callback)
            : base(info)
        {
            mInfo = info;
            mBoxHardware = boxHardware;
            mCallback = callback;
        }

        /// <summary>
        /// Static check for use before the flow starts. It reports ConfigCameraControllerNotFound
        /// when the hardware, its layer or its camera power controller interface is null, and
        /// Success otherwise.
        /// </summary>
        public static ConditionInfo PreConditionCheck(ToolboxHardware boxHardware)
        {
            if (boxHardware?.HardwareLayer?.CameraPowerControllerInterface == null)
                return new ConditionInfo(Enums.ConditionCodes.ConfigCameraControllerNotFound, Enums.ConditionLocations.HC595_CONFIGURATION_MANAGER);
            else
                return new ConditionInfo(Enums.ConditionCodes.Success, Enums.ConditionLocations.HC595_CONFIGURATION_MANAGER);
        }

        public override void Activate()
        {
            ShowUserOptionSelect();
        }

        private void ShowUserOptionSelect()
        {
            List<int> existingDrawerSlotHeights = null;
            // A null data set and an empty one both make this test false, so the selector then
            // receives null. Otherwise the existing heights come from the first calibration entry
            // only.
            if (mBoxHardware.HardwareLayer?.CameraCalibrationDataSet?.Count > 0)
            {
                existingDrawerSlotHeights = mBoxHardware.HardwareLayer.CameraCalibrationDataSet[0].GetDrawerConfigSlotHeights();
            }
            new DrawerConfigurationSelectorVM(existingDrawerSlotHeights, OnShowUserOptionSelectFinished, mBoxHardware.Info).Launch();
        }

        private void OnShowUserOptionSelectFinished(IEnumerable<int> drawerConfig)
        {
            // A null selection means the user backed out, so the flow ends before any database or
            // hardware work.
            if (drawerConfig == null)
            {
                OnFinished();
                return;
            }
            // Later steps all read this value: the Started and Completed log entries and the
            // ConfigurationSelectionData built in StartConfigurationProcess.
            mSelectedDrawerConfig = drawerConfig;
            ConfirmAbandonedDrawers();
        }

		private void CleanupAbandonedDrawers(List<int> abandonedDrawerNumbers)
        {
            // The work below runs under a please-wait overlay. Its parameterless continuation goes
            // on to SecureBox. The continuation that takes a condition code ends the flow, so
            // reconfiguration only goes on through the first.
            new GuiShared.ViewModels.PleaseWaitVM(() =>
            {
                // log event
                mInfo.SaveEventLogToDatabase(EventLog.Events.Device.ConfigurationLogBuilder.Started(mInfo.EventInfo, EventLog.Events.Device.ConfigurationLogBuilder.GetDrawerHeightsDataString(mSelectedDrawerConfig)));
                // Deactivate any tools
                foreach (var drawerNumber in abandonedDrawerNumbers)
                {
                    Common.Log.Write($"Starting to abandon tools in drawer {drawerNumber}");
                    // Each drawer gets its own transaction scope, so a failure in one drawer does
                    // not undo drawers already completed.
                    using (var scope = new System.Transactions.TransactionScope())
                    {
                        using (var connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
                        {
                            connection.Open();
                            // The current employee and one UTC timestamp are recorded for both
                            // updates made to this drawer.
                            var li = new Database.ChangeLogging.LogInfo(connection, mInfo.CurrentEmployee.Id, DateTime.UtcNow);

                            // Do a normal training of the tools in this drawer with an empty list of tools
                            var drawerTrainingUpdater = new Hardware.Toolbox.DrawerTraining.DeviceDrawerTrainingUpdater(
                                new List<(OpticalToolBox.FoamFiles.FoamFileItem, int)>(), null, drawerNumber, mInfo.DeviceLocation.Id, mInfo.UserDefinedFieldCache, false);
                            drawerTrainingUpdater.ManageUpdate(li);
                            // Perform ToolChange to make any tools orphaned in this drawer to be Deactivated
                            if (drawerTrainingUpdater.OrphanedTools.Count > 0)
                            {
                                // The tool-change updates below are built from these same tool
                                // objects, so the flag has to be set before they are created.
                                drawerTrainingUpdater.OrphanedTools.ForEach(ot => ot.Deactivated = true);  // set them as Deactivatedt first, then save those updated
                                new GuiShared.GuiUpdaters.ToolChangeLocalUpdater(
                                    drawerTrainingUpdater.OrphanedTools.Select(t => new Wcf.WcfToolChangeUpdate(t.ID, tool: t)).ToList(),
                                    mInfo.EventInfo, mInfo.UserDefinedFieldCache).Execute(li);
                            }
                        }
                        // Complete is reached only when both updates for this drawer return
                        // without throwing. Otherwise disposing the scope leaves that drawer's
                        // transaction uncommitted.
                        scope.Complete();
                    }
                    Common.Log.Write($"Finished: abandon tools in drawer {drawerNumber}");
                }
                // Note: we want to proceed with the drawer reconfig after
            }, LocalizedText.GUIStrings.PleaseWait, mInfo, Enums.ConditionLocations.HC595_REMOVE_TOOLS, () => SecureBox(), code => OnFinished()).Launch();
        }

        /// <summary>
        /// Where the layer supports system modes, this requests MaintenanceLocked and continues
        /// from OnToolboxSecured. Otherwise configuration starts at once.
        /// </summary>
        private void SecureBox()
        {
            // first make sure box is in secure mode: NOTE: for HC-595 boxes, set system mode is present in HC-595 controller hardware
            if (mBoxHardware.HardwareLayer.SupportsSetSystemMode)
                mBoxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, ToolControlHardware.Communication.Commands.SystemModes.MaintenanceLocked, OnToolboxSecured));
            else
            {
                Common.Log.Write($"Hardware layer does not support attempt to secure toolbox, starting process");
                StartConfigurationProcess();
            }
        }

        /// <summary>
        /// The process starts whatever condition code the securing request reports.
        /// </summary>
        private void OnToolboxSecured(Enums.ConditionCodes result)
        {
            StartConfigurationProcess();
        }

        private void StartConfigurationProcess()
        {
            // The camera count comes from the device serial number, not from probing the hardware.
            var numCameras = SerialNumberValidator.GetDeviceInfoFromSerialNumber(mInfo.Device.SerialNumber).NumCameras;
            switch (numCameras)
            {
                case 4:
                case 6:
                    GuiShared.ViewModels.IHardwareInitializer initializer = null;
                    // In simulation a mock initializer is used, and the chosen drawer layout is
                    // not applied to hardware.
                    if (mBoxHardware.IsSimulator)
                    {
                        initializer = new GuiShared.Device.Hardware.HardwareInitializerMock(
                            true, 10, null, null, null,
                            $"Simulating hardware configuration.\n"
                            + "Changing underlying drawer configuration not currently supported.");
                    }
                    else
                    {
                        var cameraConfig = numCameras == 4 ? CameraBoard.CameraSystemConfigurations.FourCameraSystem
                            : CameraBoard.CameraSystemConfigurations.SixCameraSystem;
                        // The slot heights become cumulative drawer positions: for example,
                        // heights 3, 4, 2 give positions 3, 7, 9.
                        var selectData = new ConfigurationSelectionData(cameraConfig, mSelectedDrawerConfig);
                        initializer = new Configurator(mBoxHardware.HardwareLayer, selectData);
                    }

                    new GuiShared.ViewModels.HardwareInitializerOverlayVM(
                        initializer,
                        OnShowConfigurationProcessFinished,
                        LocalizedText.GUIStrings.SystemConfiguration + ": " + LocalizedText.GUIStrings.DrawerHeights,
                        mInfo.Device.SerialNumber, Info).Launch();
                    break;

                default:
                    // Any count other than 4 or 6 throws, for example a serial number reporting 8
                    // cameras.
                    throw new NotSupportedException($"{numCameras} cameras not supported");
            }
        }

        private void OnShowConfigurationProcessFinished(ConditionInfo result)
        {
            // The success path logs Completed with the chosen heights. The other path logs
            // Canceled with the result details and shows the error, and its close callback still
            // reinitializes the hardware before finishing.
            if (result.Condition == Enums.ConditionCodes.Success)
            {
                mInfo.SaveEventLogToDatabase(EventLog.Events.Device.ConfigurationLogBuilder.Completed(mInfo.EventInfo, EventLog.Events.Device.ConfigurationLogBuilder.GetDrawerHeightsDataString(mSelectedDrawerConfig)));
                ReinitHardwareAndFinish();
            }
            else
            {
                mInfo.SaveEventLogToDatabase(EventLog.Events.Device.ConfigurationLogBuilder.Canceled(mInfo.EventInfo, result.DevInfo()));
                new GuiShared.ViewModels.ErrorMessageOverlayVM(result, mInfo, ReinitHardwareAndFinish).Launch();
            }
        }

        private void ReinitHardwareAndFinish()
        {
            // Reinitialization runs after both success and failure so the hardware layer is
            // rebuilt against whatever configuration the hardware now holds.
            mInfo.HardwareLayer.Reinitialize();
            OnFinished();
        }

        /// <summary>
        /// Every path through the flow except an unsupported camera count ends here. The callback
        /// gets null before the base overlay finishes.
        /// </summary>
        protected override void OnFinished()
        {
            // Notify back
            mCallback?.Invoke(null);
            base.OnFinished();
        }

        #region Drawer-specific config
        private void ConfirmAbandonedDrawers()
        {
            List<int> abandonedDrawers;
            // Drawer numbers are treated as one-based, so with 5 drawers selected only drawers 1
            // to 5 remain.
            var numSelectedDrawers = mSelectedDrawerConfig.Count();
            using (var connection = Database.DalFactory.GetDbConnection(mInfo.DbConnectionString))
            {
                connection.Open();
                var getter = new Database.Getters.WcfPocketGetter(connection);
                var drawersWithTools = (from p in getter.GetAll()
                                        select p.Drawer).Distinct().ToList();
                // Example: pockets in drawers 1, 3, 6 and 7 with 5 drawers selected give abandoned
                // drawers 6 and 7.
                abandonedDrawers = drawersWithTools.Where(etd => etd > numSelectedDrawers).ToList();
            }

            // With no abandoned drawers there is no prompt. Cleanup runs with an empty list, which
            // logs Started and moves straight on to securing the box.
            if (abandonedDrawers.Count > 0)
            {
                new GuiShared.ViewModels.DialogOverlayVM(
                    $"{string.Format(LocalizedText.GUIStrings.SelectedXDrawers, numSelectedDrawers)}\n" + $"{string.Format(LocalizedText.GUIStrings.ToolsInDrawersX, string.Join(", ", abandonedDrawers))}\n" + $"{LocalizedText.GUIStrings.AreYouSureDeactivateTools}",
                    mInfo,
                    doDelete => 
                    {
                        if (doDelete)
                            CleanupAbandonedDrawers(abandonedDrawers);
                        else
                            OnFinished();
                    },
                    LocalizedText.GUIStrings.Deactivate + ": " + LocalizedText.GUIStrings.Tools,
                    LocalizedText.GUIStrings.Cancel)
                    .Launch();
            }
            else
                CleanupAbandonedDrawers(abandonedDrawers);
        }
        #endregion

    }
}
