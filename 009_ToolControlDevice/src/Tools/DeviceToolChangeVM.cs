/*
 * Adds device-only commands to the tool change screen: training the foam signature of the selected
 * tool's pocket, replacing the tool in its pocket, and viewing a pocket signature. Training runs
 * as a chain of callbacks. The command loads the pocket signature and ROI from the database. For a
 * pallet, a LocateToolPrompterVM first asks whether to include the children; otherwise, or when
 * they are declined, a second prompt asks for confirmation. Finally the drawer foam training
 * overlay is launched with the accumulated PocketSignatureTrainingRequest. Each callback reads
 * SelectedToolDisplay again, so the selection must stay the same while the prompts are open.
 */
using System;
using System.Data.Common;
using System.Windows.Input;
using Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.Toolbox;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using ToolControlDevice.Hardware.Toolbox.Pockets;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.Toolbox.DrawerTraining.SignatureTrainerBGW;

namespace ToolControlDevice.Tools
{
    public class DeviceToolChangeVM : ToolChangeVM
    {
        private readonly IDeviceInfo mDeviceInfo;

        public DeviceToolChangeVM(IDeviceInfo deviceInfo, bool initiallySelectedStatusTab = true)
            : base(deviceInfo, deviceInfo.SessionEmployee, true, true, false, initiallySelectedStatusTab)
        {
            mDeviceInfo = deviceInfo;
            // Each command wraps its can-execute and execute methods in an AdvancedCommand with
            // its own condition location for error reporting.
            SingleToolTrainingCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand)
            {
                CanExecuteDelegate = (x) => SingleToolTrainingCommandCanExecute(),
                ExecuteDelegate = (x) => SingleToolTrainingCommandExecute()
            };

            ReplaceToolInPocketCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.TCToolChangeVM_ReplaceToolInPocketCommand)
            {
                CanExecuteDelegate = (x) => ReplaceToolInPocketCommandCanExecute(),
                ExecuteDelegate = (x) => ReplaceToolInPocketCommandCommandExecute()
            };

            ViewSignatureCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.DeviceToolChangeVM_ViewSignatureCommand)
            {
                CanExecuteDelegate = (x) => ViewSignatureCommandCanExecute(),
                ExecuteDelegate = (x) => ViewSignatureCommandExecute()
            };
        }

        public ICommand SingleToolTrainingCommand { get; }
        private bool SingleToolTrainingCommandCanExecute()
        {
            // Single-tool training needs the Device GUI, a selected tool with a pocket, and the
            // ToolTrainingSingle permission. A missing hardware layer counts as a non-standard
            // login, so it disables the command just as a real non-standard login does.
            if (mDeviceInfo.GuiType == GuiTypes.Device)
            {
                if (base.SelectedToolDisplay?.ToolInfo?.PocketID != null)
                {
                    if (mPermissions[(int)Permissions.ToolTrainingSingle])
                        return !(mDeviceInfo.HardwareLayer?.IsNonStandardLogIn ?? true);
                }
            }
            return false;
        }

        private void SingleToolTrainingCommandExecute()
        {
            // These checks validate the selection again at execution time. Each failure is raised
            // as a ToolControlException carrying its own condition code.
            if (SelectedToolDisplay == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedState, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, nameof(SelectedToolDisplay)));
            }
            if (SelectedToolDisplay?.PocketInfo == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedState, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, "SelectedToolDisplay.PocketInfo"));
            }
            if (SelectedToolDisplay.IsInKit)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ToolIsInKit, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, "In Kit"));
            }

            // Training needs ToolboxHardware specifically: any other hardware fails with
            // ExpectedData, and toolbox hardware without login support fails with
            // UserNoPermissions.
            var hardware = mDeviceInfo.HardwareLayer?.HardwareInterface as ToolboxHardware;
            if(hardware == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.ExpectedData, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, null));
            }

            if(!hardware.SupportsLogin)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UserNoPermissions, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, null));
            }

            var toolboxHAL = hardware.HardwareLayer;

            PocketSignatureFull pocketSignature;
            WcfRoi roi;
            // One connection reads everything needed and is closed before any prompt opens.
            using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
            {
                conn.Open();
                var psdb = new PocketSignaturesDb(conn, mDeviceInfo.DeviceLocation.Id);
                // True when at least one pallet record names this pocket as its pallet pocket; two
                // child records, for example, give true. The flag goes into PocketSignatureFull.
                bool hasPartnerPockets = new WcfPalletGetter(conn).FilterByPalletPocketId(SelectedToolDisplay.PocketInfo.ID).Count > 0;
                var storedSignature = psdb.GetByPocketId(SelectedToolDisplay.PocketInfo.ID);
                pocketSignature = storedSignature == null ? null : new PocketSignatureFull(storedSignature, hasPartnerPockets);
                roi = new WcfRoiGetter(conn).GetByPrimaryKey(SelectedToolDisplay.PocketInfo.ROIID);
            }

            // A pocket with no stored signature cannot be trained.
            if(pocketSignature == null)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedState, ConditionLocations.DeviceToolChangeVM_SingleToolTrainingCommand, "tool signature"));
            }

            // The request starts with only this pocket's signature, and pallet children may be
            // appended later through RequestedSignatures. Drawer.Value throws if the selected tool
            // has no drawer.
            var trainingRequest = new PocketSignatureTrainingRequest(SelectedToolDisplay.Drawer.Value, true, 3, false, false, false, new System.Collections.Generic.List<PocketSignatureFull>() { pocketSignature });
            // For a pallet the user is first asked whether to include its children. The flow
            // continues in OnIncludePalletChildrenInTrainingResponse, and this method returns
            // without showing the confirmation prompt.
            if (pocketSignature.IsPallet)
            {
                new LocateToolPrompterVM(
                    mDeviceInfo,
                    SelectedToolDisplay.Drawer.Value,
                    mDeviceInfo.Device.SerialNumber,
                    GUIStrings.PalletChildrenTrainingIncludePrompt,
                    ConditionLocations.DeviceToolChangeVM_OnIncludePalletChildrenInTrainingResponse,
                    ConditionLocations.DeviceToolChangeVM_PromptUserToIncludePalletWise,
                    toolboxHAL.DrawerStateChangeProvider,
                    new System.Collections.Generic.List<WcfRoi>() { roi },
                    (x) => { OnIncludePalletChildrenInTrainingResponse(x, roi, trainingRequest, toolboxHAL); },
                    false);
                return;
            }

            PromptUserToConfirmSingleToolTraining(roi, trainingRequest, toolboxHAL);
        }

        private void OnIncludePalletChildrenInTrainingResponse(bool? confirmed, WcfRoi palletRoi, PocketSignatureTrainingRequest trainingRequest, IToolboxHAL toolboxHAL)
        {
            Log.Write($"User response {confirmed}");
            // A null response ends the flow without training. True loads every child signature and
            // goes straight to training. False falls back to the normal confirmation prompt for
            // the pallet alone.
            if(!confirmed.HasValue)
            {
                return;
            }

            if(confirmed.Value)
            {
                Log.Write("Loading pallet children signatures to include in training");
                using (DbConnection conn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString))
                {
                    conn.Open();
                    var psdb = new PocketSignaturesDb(conn, mDeviceInfo.DeviceLocation.Id);
                    // Child pockets are looked up by the current selection's pocket ID. Any child
                    // without a stored signature aborts with an exception before anything is
                    // launched, so partial child lists are never trained.
                    foreach (var child in new WcfPalletGetter(conn).FilterByPalletPocketId(SelectedToolDisplay.PocketInfo.ID))
                    {
                        var childSig = psdb.GetByPocketId(child.ToolPocketID);
                        if (childSig == null)
                        {
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.UnexpectedState, ConditionLocations.DeviceToolChangeVM_OnIncludePalletChildrenInTrainingResponse, $"child pocket {child.ToolPocketID}"));
                        }
                        // Children are added with hasPartnerPockets false.
                        trainingRequest.RequestedSignatures.Add(new PocketSignatureFull(childSig, false));
                    }
                }

                // Choosing to include the children counts as confirmation, so no second prompt is
                // shown.
                OnConfirmSingleToolTrainingResponse(true, trainingRequest, toolboxHAL);
            }
            else
            {
                PromptUserToConfirmSingleToolTraining(palletRoi, trainingRequest, toolboxHAL);
            }
        }


        private void PromptUserToConfirmSingleToolTraining(
            WcfRoi toolRoi,
            PocketSignatureTrainingRequest trainingRequest,
            IToolboxHAL toolboxHAL)
        {
            // The prompt ends with the tool's grid data and description joined by a slash. With
            // grid data X and description Y, for example, it ends with "X/Y ?".
            new LocateToolPrompterVM(
                mDeviceInfo,
                SelectedToolDisplay.Drawer.Value,
                mDeviceInfo.Device.SerialNumber,
                GUIStrings.Confirm + ": " +
                GUIStrings.Training + " " + SelectedToolDisplay.PrimaryGridData + "/" +
                SelectedToolDisplay.ToolDescriptionString + " ?",
                ConditionLocations.DeviceToolChangeVM_PromptUserToConfirmSingleToolTraining,
                ConditionLocations.DeviceToolChangeVM_OnConfirmSingleToolTrainingResponse,
                toolboxHAL.DrawerStateChangeProvider,
                new System.Collections.Generic.List<WcfRoi>() { toolRoi },
                (x) => { OnConfirmSingleToolTrainingResponse(x, trainingRequest, toolboxHAL); },
                false);

        }

        private void OnConfirmSingleToolTrainingResponse(bool? confirmed, PocketSignatureTrainingRequest trainingRequest, IToolboxHAL toolboxHAL)
        {
            Log.Write($"User response: {confirmed}");
            // A null response leaves without logging a decision or launching anything.
            if(!confirmed.HasValue)
            {
                return;
            }

            if(confirmed.Value)
            {
                Log.Write($"Starting individual tool training for\n{SelectedToolDisplay.ToolInfo.LogInfo()}");
                // Training itself runs in the foam training overlay; this method only hands over
                // the request, the toolbox HAL and the device info.
                new ToolControlDevice.OverlayControls.DrawerFoamTrainingOverlayVM(trainingRequest, toolboxHAL, mDeviceInfo)
                .Launch();
            }
            else
            {
                Log.Write("User declined");
            }
        }

        public ICommand ReplaceToolInPocketCommand { get; }
        /// <summary>
        /// Device and Ballistic GUIs apply the same test: device admin, a selected tool with a
        /// pocket, and no non-standard login, where a missing hardware layer counts as one. Every
        /// other GUI type disables replacement.
        /// </summary>
        bool ReplaceToolInPocketCommandCanExecute()
        {
            //only supported for non-audit checkouts
            if (mDeviceInfo.GuiType == GuiTypes.Device)
            {
                if (mDeviceInfo.IsDeviceAdmin && SelectedToolDisplay?.ToolInfo?.PocketID != null)
                {
                    return !(mDeviceInfo.HardwareLayer?.IsNonStandardLogIn ?? true);
                }
            }
            else if (mDeviceInfo.GuiType == GuiTypes.Ballistic) //hack - for ballisitic we just want to allow this feature if the tool is not checked out
            {
                if (mDeviceInfo.IsDeviceAdmin && SelectedToolDisplay?.ToolInfo?.PocketID != null)
                {
                    return !(mDeviceInfo.HardwareLayer?.IsNonStandardLogIn ?? true);
                }
            }
            return false;
        }

        void ReplaceToolInPocketCommandCommandExecute()
        {
            // Unsaved edits to the selected tool block replacement. The user is told to save
            // first, and no replacement overlay opens.
            if (SelectedToolDisplay.IsChanged)
            {
                new MessageOverlayVM(GUIStrings.SaveChangesFirst, mInfo)
                    .Launch();
                return;
            }

            new ToolReplacementForPocketVM(mDeviceInfo, SelectedToolDisplay, null)
                .Launch();
        }

        public ICommand ViewSignatureCommand { get; }
        bool ViewSignatureCommandCanExecute()
        {
            // Unlike the other two commands, viewing a signature needs only a selected tool with a
            // pocket, whatever the GUI type, permission or login.
            return SelectedToolDisplay?.ToolInfo?.PocketID != null;
        }

        void ViewSignatureCommandExecute()
        {
            int? pocketId = SelectedToolDisplay?.ToolInfo?.PocketID;
            if (pocketId != null)
            {
                // The pattern replaces each \r and each \n separately. For example, "A\r\nB"
                // becomes "A, , B", and "A\nB" becomes "A, B".
                var titleText = System.Text.RegularExpressions.Regex.Replace(SelectedToolDisplay.PrimaryGridData, @"\n|\r", ", ");
                new VisualizedSignatureVM(GUIStrings.Signature + ": " + titleText, mDeviceInfo, pocketId.Value).Launch();
            }
        }
    }
}
