/*
 * Supplies the rotary tambour versions of the return, issue, verification and restock state
 * managers to the shared compartment workflow selector. The base class calls these factory
 * overrides when a workflow starts. Every factory reads the hardware from TheDeviceInfo rather
 * than from the info argument and casts it with "as", so the managers get null when that hardware
 * interface is not a RotaryTambourHardware.
 */
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.Restock;
using ToolControlDevice.Hardware.LockerHub.Return;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlDevice.Hardware.RotaryTambour.Issue;
using ToolControlDevice.Hardware.RotaryTambour.Restock;
using ToolControlDevice.Hardware.RotaryTambour.Return;
using ToolControlDevice.Hardware.RotaryTambour.Verifications;
using ToolControlGUI.Tools.DisplayClasses;
using System;
using System.Collections.Generic;
using Database.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.RotaryTambour.UserControls
{
    /// <summary>
    /// This class inherits from AbstractCompartmentWorkFlowSelectVM.  All logic
    /// specific to a rt goes here, the rest goes in the super
    /// class.
    /// </summary>
    public class RotaryTambourCompartmentWorkFlowSelectVM : AbstractCompartmentWorkFlowSelectVM
    {
        public RotaryTambourCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback)
            : base(info, cache, loggedInInfo, logOutCallback)
        {
        }

        /// <summary>
        /// Forwards the target employee and any preselected return list unchanged. The
        /// already-scanned flag only matters when a single preselected tool is being returned.
        /// </summary>
        protected override AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info,
            ToolDisplayCache toolDisplayCache,
            WcfEmployee targetEmployee,
            List<ToolDisplay> preSelectedReturnList = null,
            bool preSelectedSingleToolReturnAlreadyScanned = false)
        {
            return new ToolReturnStateManagerRotaryTambour(
                info,
                TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware,
                toolDisplayCache,
                targetEmployee,
                preSelectedReturnList,
                preSelectedSingleToolReturnAlreadyScanned);
        }


        /// <summary>
        /// Preselected tools default to null, which lets the issue manager start with no tool
        /// chosen.
        /// </summary>
        protected override AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info,
            ToolDisplayCache toolDisplayCache,
            List<ToolDisplay> preSelectedTools = null)
        {
            return new ToolIssueStateManagerRotaryTambour(
                info,
                TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware,
                toolDisplayCache,
                preSelectedTools);
        }

        /// <summary>
        /// Takes the hardware first and the device info second, the reverse of the other factories.
        /// </summary>
        protected override VerificationStateManager GetVerificationStateManager(IDeviceInfo info)
        {
            return new VerificationStateManagerRotaryTambour(TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware, info);
        }

        /// <summary>
        /// Passes the hardware last here, unlike the return and issue factories.
        /// </summary>
        protected override AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
        {
            return new ToolRestockStateManagerRotaryTambour(info, toolDisplayCache, TheDeviceInfo.HardwareLayer.HardwareInterface as RotaryTambourHardware);
        }

        /// <summary>
        /// Restock is always allowed on this device, whatever state the base class holds.
        /// </summary>
        protected override bool RestockCanExecute
        {
            get
            {
                return true;
            }
        }
    }
}
