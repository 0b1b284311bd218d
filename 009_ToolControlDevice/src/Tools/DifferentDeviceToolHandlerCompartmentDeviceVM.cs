/*
 * Lets a tool from another device be transferred into a compartment on this device. Transfer is
 * allowed only when the caller reports that inventory compartments are free. Otherwise a reason
 * line is added for the user. An allowed transfer runs the tool load process with the tool already
 * chosen.
 */
using System;
using System.Text;
using GuiShared.ViewModels;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlDevice.Hardware.Compartments;
using ToolControlDevice.Hardware.LockerHub.CompartmentEdit;
using Database.DisplayClasses;

namespace ToolControlDevice.Tools
{
	public class DifferentDeviceToolHandlerCompartmentDeviceVM : DifferentDeviceToolHandlerVM
	{
		/// <summary>
		/// Fixed at construction, so compartments that free up later are not seen by this view
		/// model.
		/// </summary>
		protected readonly bool mHasInventoryCompartmentsAvailable;
		private readonly ToolDisplayCache mToolDisplayCache;
		public DifferentDeviceToolHandlerCompartmentDeviceVM (
			ToolDisplay tool, IDeviceInfo deviceInfo, ToolDisplayCache toolDisplayCache, bool hasInventoryCompartmentsAvailable, Action<OverlayFinishTypes> closedCallback)
			: base(tool, deviceInfo, closedCallback, GUIStrings.AssignCompartmentForToolFromAnotherDevice)
		{
			mHasInventoryCompartmentsAvailable = hasInventoryCompartmentsAvailable;
			mToolDisplayCache = toolDisplayCache;
		}

		/// <summary>
		/// When no compartment is free, adds " - Compartments: None available" in the localized
		/// strings and returns false. It returns true otherwise and leaves the reasons untouched.
		/// </summary>
		protected override bool IsValidToTransfer (ToolDisplay tool, StringBuilder transferForbiddenReasons)
		{
			if (!mHasInventoryCompartmentsAvailable)
			{
				transferForbiddenReasons.AppendLine(" - " + GUIStrings.Compartments + ": " + GUIStrings.NoneAvailable);
			}

			return mHasInventoryCompartmentsAvailable;
		}

		protected override void LaunchTransferProcess ()
		{
			// Passing the tool makes the load process skip its tool pick step, and the null
			// callback means no result comes back here.
			new ToolLoadProcessVM(mDeviceInfo,null,mTool,mToolDisplayCache).Start();
		}
	}
}
