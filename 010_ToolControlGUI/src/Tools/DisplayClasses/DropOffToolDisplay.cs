/*
 * Wraps a tool for display at a compartment-based point and adds a compartment label, a multi-line
 * description and a short issue summary. The constructor builds the description once. The issue
 * summary is built on first read and then cached. Process status selects the condition view for
 * three statuses. Every other status falls back to the shared helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Database.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Wcf;
using LocalizedText = ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.DisplayClasses
{
	public class DropOffToolDisplay : ToolDisplay, IDropOffToolDisplay<ToolStatusDisplay>
	{
		private readonly int? mCompartment;

		public DropOffToolDisplay(WcfTool tool, WcfMasterTool masterTool, WcfLocation homeLocation, string homeLocationPath,
		  IEnumerable<ToolStatusDisplay> toolStatuses, StatusTypeSupportedDevices toolType, ToolDisplayCache toolDisplayCache,
		  IssuedToolDisplay issuedToolDisplay = null, WcfUnit issueUnit = null, IEnumerable<ToolMaintenanceDisplay> toolMaintenances = null,
		  string kitParent = null, WcfPocket pocket = null, int? compartment = null)
		  : base(tool, masterTool, homeLocation, homeLocationPath, toolStatuses, toolType, toolDisplayCache, issuedToolDisplay,
			issueUnit, toolMaintenances, kitParent, pocket, null, null)
		{
			// A null compartment makes LocationInfo return null.
			mCompartment = compartment;
			// The first line is the master tool description. Each optional field below adds one
			// "label: value" line only when its value is non-empty.
			var tmpDescription = new StringBuilder(masterTool.Description);
			if (!string.IsNullOrEmpty(tool.SerialNumber))
			{
				tmpDescription.Append("\n" + LocalizedText.GUIStrings.SerialNumberAbbreviation + ": " + tool.SerialNumber);
			}
			if (!string.IsNullOrEmpty(tool.CustomerID))
			{
				tmpDescription.Append("\n" + LocalizedText.GUIStrings.CustomerIdAbbreviation + ": " + tool.CustomerID);
			}
			// A user-defined field is shown only if the cache also has a title for it. An untitled
			// field with a value is left out.
			if (!string.IsNullOrEmpty(tool.User01) && !string.IsNullOrEmpty(toolDisplayCache.UserDefinedFieldTitle01))
			{
				tmpDescription.Append("\n" + toolDisplayCache.UserDefinedFieldTitle01 + ": " + tool.User01);
			}
			if (!string.IsNullOrEmpty(tool.User02) && !string.IsNullOrEmpty(toolDisplayCache.UserDefinedFieldTitle02))
			{
				tmpDescription.Append("\n" + toolDisplayCache.UserDefinedFieldTitle02 + ": " + tool.User02);
			}
			// Stored in the base field once here. Later changes to the tool are not reflected.
			mToolDescriptionString = tmpDescription.ToString();
		}

		public override string IssuedToolDescriptionString
		{
			get
			{
				if (IsIssued)
				{
					// Built on first read only. A later change to the process status does not
					// rebuild the string.
					if (mIssuedToolDescriptionString == null)
					{
						if (IssuedTool == null)
							mIssuedToolDescriptionString = string.Empty;
						else
						{
							var tmpDate = IssuedTool.IssuedTime.ToLocalTime();
							// In transit, the employee's name is shown; in every other status, the
							// root of the home location path is shown. For example: "<root> <short
							// date> <short time>".
							var tmpIssuedTo = ToolProcessStatus?.StatusType.Id == (int)ToolStatuses.InTransit ? IssuedTool.Employee.DisplayName : HomeLocationPathRoot;
							mIssuedToolDescriptionString = tmpIssuedTo + " " + tmpDate.ToShortDateString() + " " + tmpDate.ToShortTimeString();
						}
					}
					return mIssuedToolDescriptionString;
				}
				return string.Empty;
			}
		}

		public override string LocationInfo
		{
			get
			{
				// For compartment 3 this gives "<Door label>: 3".
				return mCompartment == null ? null : string.Format("{0}: {1}", LocalizedText.GUIStrings.Door, mCompartment);
			}
		}

		public string StatusChangesString
		{
			get
			{
				// Lists the display names of statuses that are both changed and active, joined by
				// ", ". WaitingForCourier is always left out.
				return string.Join(", ", ToolStatusesCollection.Where(ts => ts.IsChanged && ts.IsActive && ts.StatusType.Id != (int)ToolStatuses.WaitingForCourier)
					.Select(ts => ts.StatusType.DisplayName));
			}
		}
		public int? InProcessId { get; set; }
		public int ItemId
		{
			// Returns -1 when there is no tool info.
			get { return ToolInfo?.ID ?? -1; }
		}

		protected override void UpdateConditionViewCondition()
		{
			// The cast keeps a missing process status as null. Null and any unlisted status go to
			// the default branch.
			switch ((ToolStatuses?)ToolProcessStatus?.StatusType.Id)
			{
				case ToolStatuses.WaitingForCourier:
					ConditionViewCondition = ConditionViewTypes.CheckedIn;
					break;
				case ToolStatuses.InTransit:
					ConditionViewCondition = ConditionViewTypes.Handcart;
					break;
				case ToolStatuses.WaitingForEmployee:
					ConditionViewCondition = ConditionViewTypes.Issued;
					break;
				default:
					ConditionViewCondition = ConditionViewHelper.UpdateConditionView(isStatusAlerted: IsStatusAlerted, isManagedOutOfBox: IsManagedOutOfBox);
					break;
			}
		}
	}
}
