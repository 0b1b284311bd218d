/*
 * Lets a user tune a pocket's signature match constants and an optional colour override, and see
 * how detection scores against the last detection data received. OnToolDetectionDataAvailableEvent
 * stores each incoming pocket signature and data pair, and every later change re-runs detection on
 * that stored pair through RerunPreviousDetectionData. Pressing Return in a constant, leaving it,
 * changing the override and restoring defaults all trigger that re-run. Saving writes the
 * constants, or null when no override is active, to the pocket's database row and then publishes a
 * drawer event.
 */
using System;
using System.Linq;
using System.Data.Common;

using System.Windows.Input;
using System.Windows.Media;

using GuiShared;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Pockets;
using ToolControlSystem.LocalizedText;
using ToolControlDevice.Hardware.CameraBoard;

using Database.Update;

namespace ToolControlDevice.Hardware.Toolbox.Pockets
{
    internal class ScoreAlgorithmVM : AbstractPocketSignatureConstantsVM
    {
        private readonly IDeviceInfo mInfo;
        private readonly WcfPocket mPocket;
        private string mCurrentSignatureOverride;
        private string mDetectionResults;
        private (PocketSignature pocketSignature, ToolDetectionSummaryData data) mPreviousDetectionData;

        #region CONSTRUCTORS
        public ScoreAlgorithmVM(IDeviceInfo info, WcfPocket pocket, string initialPocketSignatureConstants)
        {
            this.mInfo = info;
            this.mPocket = pocket;
            // Edit rights are set before the signatures load, and both commands below are enabled
            // only while CanEdit is true.
            this.UpdateCanEdit(this.mInfo.CurrentEmployeePermissionsAtDevice);
            this.LoadSignatures(initialPocketSignatureConstants);

            this.RestoreDefaultsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.PocketIdDataVM_RestoreDefaultsCommandExecute, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => this.CanEdit,
                ExecuteDelegate = x => this.RestoreDefaultsCommandExecute(),
            };
            this.SaveSignatureConstantsCommand = new AdvancedCommand(info.ErrorHandlerFactory, ConditionLocations.Na_3109E369, HandlerType.DisplayOverlay, true)
            {
                CanExecuteDelegate = x => this.CanEdit,
                ExecuteDelegate = x => this.SaveSignatureConstantsCommandExecute(),
            };
        }
        #endregion

        #region PROPERTIES
        public ICommand RestoreDefaultsCommand { get; } //called when the restore defaults button is clicked

        private void RestoreDefaultsCommandExecute()
        {
            // Passing null reloads the default constants, and the re-run then shows their effect
            // on the stored data.
            this.LoadSignatures(null);
            this.RerunPreviousDetectionData();
        }

        public ICommand SaveSignatureConstantsCommand { get; }

        #region Save CMD
        private void SaveSignatureConstantsCommandExecute()
        {
            // Stays null unless an override is active, so saving without an override stores null
            // for this pocket.
            string sigConstants = null;
            if (this.IsOverrideActive)
            {
                sigConstants = SignatureConstantsSerializer.SerializeToString(new PocketSignatureConstants() { Absent = this.mSignatureMatchConstants_Absent, Present = this.mSignatureMatchConstants_Present });
            }

            using (var db = Database.DalFactory.GetDbConnection(this.mInfo.DbConnectionString))
            {
                db.Open();
                new PocketSignaturesDb(db, this.mInfo.Device.InventoryLocationId).UpdateConstants(this.mPocket.ID, sigConstants);
            }

            // Publishes InvalidateCachedPocketsForDrawerDataEvent with the pocket's drawer once
            // the database write has finished.
            this.mInfo.EventManager.GetEvent<GuiShared.Events.InvalidateCachedPocketsForDrawerDataEvent>().Publish(this.mPocket.Drawer);
        }
        #endregion

        public string CurrentSignatureOverride
        {
            get { return this.mCurrentSignatureOverride; }
            set
            {
                this.mCurrentSignatureOverride = value;
                // Setting the override gives no property change notice; it only re-runs detection
                // so the results reflect the new colours.
                this.RerunPreviousDetectionData();
            }
        }

        public string DetectionResults
        {
            get { return this.mDetectionResults; }
            set
            {
                this.mDetectionResults = value;
                this.OnPropertyChanged(nameof(this.DetectionResults));
            }
        }
        #endregion

        #region AVAILABLE METHODS
        public void RerunPreviousDetectionData()
        {
            // Runs detection again on the stored pair through ThreadHelper. Before any data has
            // arrived, both values are null, so the results become NotAvailable.
            ThreadHelper.BackgroundTaskWithDisplayHandler(ConditionLocations.DoesntNeedThisHashItsJustForBackgroundWorkersForThisClass, this.mInfo, () => this.OnToolDetectionDataAvailableEvent(this.mPreviousDetectionData.pocketSignature, this.mPreviousDetectionData.data));
        }
        
        public void OnToolDetectionDataAvailableEvent(PocketSignature pocketSignature, ToolDetectionSummaryData data)
        {
            // A null signature or null data sets the results to NotAvailable and leaves the stored
            // pair unchanged.
            if (pocketSignature == null || data == null)
            {
                this.DetectionResults = GUIStrings.NotAvailable;
                return;
            }

            this.mPreviousDetectionData = (pocketSignature, data);

            // The override replaces the colours of the signature matching the pocket's first
            // region in a copy of the data, so the data stored above keeps the received colours
            // for later re-runs.
            if (!string.IsNullOrWhiteSpace(this.mCurrentSignatureOverride))
            {
                // If the override cannot be parsed, or no signature matches the first region's
                // camera region ID, First throws and the empty catch keeps the data as received.
                try
                {
                    var sigColors = ColorData.ParseSignatureColors(this.mCurrentSignatureOverride, 10);
                    var overridden = data.Signatures.First(sig => pocketSignature.Regions[0].CameraRegionID == sig.CameraRegionID);
                    data = new ToolDetectionSummaryData(data.Drawer) { TagData = data.TagData, Signatures = data.Signatures.Select(sig => sig != overridden ? sig
                        : new SignatureData(0) { Partial = sig.Partial, CameraRegionID = sig.CameraRegionID, Colors = sigColors.ToList() }).ToList() };
                }
                catch { }
            }

            // Starts from the defaults and replaces only the sides that are set. For example, with
            // only Present set, Absent keeps its default value.
            var constants = PocketSignatureConstants.Default();
            constants.Absent = this.mSignatureMatchConstants_Absent ?? constants.Absent;
            constants.Present = this.mSignatureMatchConstants_Present ?? constants.Present;
            var algorithm = new PocketStateDetection();
            algorithm.FindPocketDetectedState(pocketSignature, data, 6, true, out _, constants, false);
            // The detection outcome is discarded, and only the algorithm's log text is shown.
            this.DetectionResults = algorithm.LogInfo;
        }
        #endregion

        #region AbstractPocketSignatureConstantsVM Overrides
        public override void KeyPressedInConstant(Key pressedKey)
        {
            // Only Return starts a re-run, and every other key is ignored.
            if (pressedKey == Key.Return)
            {
                this.RerunPreviousDetectionData();
            }
        }

        public override void ConstantLostFocus()
        {
            this.RerunPreviousDetectionData();
        }
        #endregion
    }
}
