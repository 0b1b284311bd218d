using System;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Wcf;
using Database.DisplayClasses;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class ToolParentDisplay : ToolDisplay
    {
        public ToolParentDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath, IEnumerable<ToolStatusDisplay> toolStatuses,
                StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache, IssuedToolDisplay issuedToolDisplay = null,
                WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null, string kitParent = null,
                WcfPocket pocket = null, WcfCompartment compartment = null, List<int> assignedEmployeeIds = null)
        : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay, issueUnit, toolMaintenances, kitParent, pocket, compartment, assignedEmployeeIds)
        {
            // Every display built by this class is flagged as a kit.
            IsKit = true;
        }

        /// <summary>
        /// A prompt is due only once the issued quantity has changed and no inspection answer is
        /// recorded yet.
        /// </summary>
        public bool IsInspectionPromptPending
        {
            get
            {
                return IssuedToolQuantityIsChanged && Inspected == null;
            }
        }

        protected override void RefreshIsChanged(bool otherIsChanged = false)
        {
            // Any assigned kit child list, even an empty one, counts as a change to save.
            base.RefreshIsChanged(KitTools != null || otherIsChanged);
        }

        public override WcfToolChangeUpdate WcfUpdate(DateTime logTime, WcfEmployee responsibleEmployee)
        {
            WcfToolChangeUpdate returnValue = base.WcfUpdate(logTime, responsibleEmployee);
            // Kit children are attached after the base update so the base class need not know
            // about kits.
            returnValue.KitTools = KitTools;
            return returnValue;
        }

        public WcfToolsParentChild[] KitTools { get; private set; }
        public void KitToolChange(WcfToolsParentChild[] kitTools)
        {
            KitTools = kitTools;
            RefreshIsChanged();
        }

        /// <summary>
        /// Nullable<bool> for Inspected.  Null means not yet inspected.  False means they want to continue with the bad tools in kit, and
        /// true when they have acknowledged the inspection.
        /// </summary>
        public bool? Inspected { get; private set; }

        /// <summary>
        /// Injected callback assignment from the UI. This is the callback method to be invoked to start a inspection session.
        /// The callback should be in the form of:
        /// void InspectionKitClass ( ToolParentDisplay ToolParent, OverlayFinishTypes PreviousFinishType, Action<OverlayFinishTypes> inspectionCallback, bool? issuingOverride, bool skipInspections)
        /// where after the session is complete, it's contained in the Action<OverlayFinishTypes> inspectionCallback.
        /// </summary>
        public Action<ToolParentDisplay, OverlayFinishTypes, Action<OverlayFinishTypes>, bool?, bool> KitInspectionCallback { get; set; }

        public void InspectionRequest(Action<OverlayFinishTypes> callback, OverlayFinishTypes previousFinishType, bool? issuingOverride = null, bool skipInspections = false)
        {
                // KitInspectionCallback must be set before this runs; there is no null check.
                KitInspectionCallback(this, previousFinishType, (result) =>
                {
                    // Continuing with tools in an unaccepted condition records false; a cancelled
                    // session leaves Inspected as it was.
                    if (result == OverlayFinishTypes.Continue)
                    {
                        Inspected = false;
                    }
                    else if (!result.IsCancelled())
                    {
                        Inspected = true;
                    }
                    // The caller's callback receives every result, cancelled ones included.
                    if (callback != null)
                    {
                        callback(result);
                    }
                }, issuingOverride, skipInspections);
        }

        protected override void ReturnConditionCheck(bool silentMode)
        {
            // The confirmation sound plays only when not silent and the device type supports kit
            // inspection; the base check runs in every case.
            if (!silentMode && ToolType.SupportsKitInspection())
            {
                if (SoundCallback != null)
                {
                    SoundCallback(SoundFiles.card_return_parent_conditions_correct, null /*prompted tool type*/);
                }
            }
            base.ReturnConditionCheck(silentMode);
        }

        public string BuildBaseToolString()
        {
            return String.Format("{0}: {1}, {2}: {3}, {4}: {5}",
                                          GUIStrings.PartNumber, MasterTool.PartNumber, GUIStrings.Description, MasterTool.Description, GUIStrings.ToolID, Id);
        }

        public void InjectKitChildStatusTypes(List<ToolStatuses> childToolStatuses)
        {
            foreach (ToolStatuses status in childToolStatuses)
            {
                // Each child status is switched on for the kit with no log detail, and -1 is
                // passed in place of a real driver.
                ActivateStatus(status, null, null, StatusLogReasons.Generic, -1 /* fake driver */);
            }
        }
    }
}
