/*
 * Plugs LockerHub-specific workflow state managers into the compartment workflow selector. The
 * base class receives the device info, tool cache, logged-in info and logout callback unchanged,
 * and each override builds a new manager from the arguments it is given. Return, issue and restock
 * use LockerHub subclasses, while verification uses the general VerificationStateManager.
 */
using Database.DisplayClasses;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlDevice.Hardware.LockerHub.Restock;
using System;
using System.Collections.Generic;
using ToolControlDevice.Hardware.LockerHub.UserControls;
using ToolControlDevice.Hardware.LockerHub.Verifications;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Selectors;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.LockerHub.UserControls
{
	public class LockerHubCompartmentWorkFlowSelectVM : AbstractCompartmentWorkFlowSelectVM
	{
		public LockerHubCompartmentWorkFlowSelectVM(IDeviceInfo info, ToolDisplayCache cache, WcfDropOffDeviceLogInInfo loggedInInfo, Action logOutCallback) : base
			(info, cache, loggedInInfo, logOutCallback)
		{
		}

		/// <summary>
		/// Passes the optional pre-selected return list and the already-scanned flag straight
		/// through; with the defaults, the manager gets null and false.
		/// </summary>
		protected override ToolControlDevice.Hardware.LockerHub.Return.AbstractToolReturnStateManager GetToolReturnStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, WcfEmployee targetEmployee, List<ToolDisplay> preSelectedReturnList = null, bool preSelectedSingleToolReturnAlreadyScanned = false)
		{
			return new ToolControlDevice.Hardware.LockerHub.Return.ToolReturnStateManagerLockerHub(info,
				toolDisplayCache,
				targetEmployee,
				preSelectedReturnList,
				preSelectedSingleToolReturnAlreadyScanned);
		}

		protected override AbstractToolIssueStateManager GetToolIssueStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache, List<ToolDisplay> preSelectedTools = null)
		{
			// A null preSelectedTools is forwarded as is.
			return new ToolIssueStateManagerLockerHub(info, toolDisplayCache, preSelectedTools);
		}

		protected override VerificationStateManager GetVerificationStateManager(IDeviceInfo info)
		{
			// Only the device info is needed here; no tool cache is passed.
			return new VerificationStateManager(info);
		}

		protected override AbstractToolRestockStateManager GetRestockStateManager(IDeviceInfo info, ToolDisplayCache toolDisplayCache)
		{
			return new ToolRestockStateManagerLockerHub(info, toolDisplayCache);
		}
	}
}
