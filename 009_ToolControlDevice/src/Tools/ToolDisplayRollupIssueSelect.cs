/*
 * Each Issue press normally adds one to the pending count and takes one from the available count;
 * each Cancel press reverses that. Both counts are shown through CustomLabel. The first Issue
 * press runs a certification check, and later presses skip it once it has passed. When clean stock
 * (tools with no statuses) is used up, the tile opens IssueToolSelectVM so individual tools can be
 * picked. mNeedsChoice then sends later presses, and cancels of more than one unit, through that
 * dialog. For kit parents, the constructor also injects the distinct status types of their child
 * tools.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Database;
using Database.Getters;
using GuiShared;
using static GuiShared.Events;
using GuiShared.ViewModels;
using ToolControlDevice.Hardware.LockerHub.Issue;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Tools;

/// <summary>
/// The display for a roll up where the employee can manually select tools for issue
/// </summary>
public class ToolDisplayRollupIssueSelect : ToolDisplayRollup
{
	private readonly IssuedToolCertificationChecker mCertChecker;
	private readonly System.Func<List<ToolDisplay>> mFullToolListGetter;
	/// <summary>
	/// True when the current employee is assigned an available tool that carries statuses; clean
	/// stock is then limited to that employee's own tools.
	/// </summary>
	private readonly bool mHasDirtyAssignedTools;
	/// <summary>
	/// Example: bin A is assigned to the employee, has statuses and quantity 1; bin B is
	/// unassigned, clean and has quantity 2. The flag is true and clean quantity is 0, so the first
	/// Issue press opens the selection dialog.
	/// </summary>
	private decimal mAvailableCleanQuantity;

	public ToolDisplayRollupIssueSelect(
			List<ToolDisplay> toolDisplays, 
			IDeviceInfo deviceInfo, 
			IssuedToolCertificationChecker certChecker,
			System.Func<List<ToolDisplay>> fullToolListGetter) :
		base(toolDisplays, deviceInfo)
	{
		mCertChecker = certChecker;
		mFullToolListGetter = fullToolListGetter;

		AvailableQuantity = toolDisplays.Sum(td => td.QuantityAvailable);
		PendingIssueQuantity = 0;

		UpdateQtyLabel();

		// Status types are injected only when the first entry is a kit parent; every parent
		// display in the list then gets them, using one shared connection.
		if (Tool is ToolParentDisplay)
		{
			using var dbConn = DalFactory.GetDbConnection(mDeviceInfo.DbConnectionString);
			dbConn.Open();
			var statusTypeGetter = new WcfStatusTypeGetter(dbConn, null, null);
			foreach (var toolDisplay in ToolDisplays)
			{
				if (toolDisplay is ToolParentDisplay parentDisplay)
				{
					var childStatusTypes = statusTypeGetter.FilterByKitParentToolId(toolDisplay.Id);
					parentDisplay.InjectKitChildStatusTypes(childStatusTypes
						.Select(cst => (ToolStatuses)cst.Id)
						.Distinct()
						.ToList());
				}
			}
		}

		mHasDirtyAssignedTools = toolDisplays.Any(td =>
			td.AssignedEmployeeId == mDeviceInfo.CurrentEmployee.Id
			&& td.QuantityAvailable > 0
			&& td.ToolStatusesCollection.Count > 0);

		mAvailableCleanQuantity = toolDisplays
			.Where(td => td.ToolStatusesCollection.Count == 0 && (!mHasDirtyAssignedTools || td.AssignedEmployeeId == mDeviceInfo.CurrentEmployee.Id))
			.Sum(td => td.QuantityAvailable);

		IssueCommand = new AdvancedCommand(
			mDeviceInfo.ErrorHandlerFactory,
			ConditionLocations.DeviceRollupIssue,
			HandlerType.DisplayOverlay,
			true)
		{
			CanExecuteDelegate = x => IssueCommandCanExecute(),
			ExecuteDelegate = x => IssueCommandExecute()
		};

		CancelIssueCommand = new AdvancedCommand(
			mDeviceInfo.ErrorHandlerFactory,
			ConditionLocations.DeviceRollupCancelIssue,
			HandlerType.DisplayOverlay,
			true)
		{
			CanExecuteDelegate = x => CancelIssueCommandCanExecute(),
			ExecuteDelegate = x => CancelIssueCommandExecute()
		};
	}

	/// <summary>
	/// Set from the dialog result. It is cleared when clean stock covers the pending count;
	/// otherwise it is kept and used as the preselection the next time the dialog opens.
	/// </summary>
	public List<ToolDisplay> ManualSelectedIssueTools { get; private set; }

	private void UpdateQtyLabel() 
	{
		// The pending part is padded to ten characters so the available text starts in a steady
		// position.
		var pendingStr = IsPendingIssue ? $"🔧: {PendingIssueQuantity}".PadRight(10) : "";
		CustomLabel = $"{pendingStr}{GUIStrings.Available}: {AvailableQuantity}";
	}

	public decimal AvailableQuantity
	{
		get => mAvailableQuantity;
		set
		{
			mAvailableQuantity = value;
			OnPropertyChanged(nameof(AvailableQuantity));
		}
	}
	private decimal mAvailableQuantity;

	public decimal PendingIssueQuantity
	{
		get => mPendingIssueQuantity;
		set
		{
			mPendingIssueQuantity = value;
			OnPropertyChanged(nameof(PendingIssueQuantity));
			// IsPendingIssue is derived from this value, so it is notified along with it.
			OnPropertyChanged(nameof(IsPendingIssue));
		}
	}

	private decimal mPendingIssueQuantity;
	private bool mNeedsChoice;
	private bool mCertCheckPassed;

	public ICommand IssueCommand { get; }

	public bool IsPendingIssue => PendingIssueQuantity > 0;

	private bool IssueCommandCanExecute() => AvailableQuantity > 0;

	/// <summary>
	/// A failed check does nothing, so the next press checks again.
	/// </summary>
	private void IssueCommandExecute()
	{
		if (!mCertCheckPassed)
		{
			mCertChecker.Check(Tool, 0, pass =>
			{
				if (pass)
				{
					mCertCheckPassed = true;
					_IssueCommandExecute();
					// Refreshing CanExecute is needed because the counts just changed: available
					// may reach 0, which disables Issue, and pending may become positive, which
					// enables Cancel.
					mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
				}
			});
		}		
		else
		{
			_IssueCommandExecute();
			mDeviceInfo.CommandFactory.RefreshCommandCanExecute();
		}
	}

	private void LaunchIndividualToolSelectVM()
	{
		// The default preselection is the clean, available tools, limited to the employee's own
		// when dirty assigned tools exist.
		var alreadySelected = ManualSelectedIssueTools ?? ToolDisplays.Where(td => 
			td.QuantityAvailable > 0 && 
			td.ToolStatusesCollection.Count == 0 && 
			(!mHasDirtyAssignedTools || td.AssignedEmployeeId == mDeviceInfo.CurrentEmployee.Id)).ToList();

		var remainingToolsForSelection = ToolDisplays
			.Where(t => t.QuantityAvailable > 0 && !alreadySelected.Any(exist => exist.Id == t.Id))
			.ToList();

		var tsvm = new IssueToolSelectVM(
			mDeviceInfo, 
			remainingToolsForSelection, 
			alreadySelected, 
			mFullToolListGetter?.Invoke(), 
			true, 
			t =>
			{
				// A null result leaves every count unchanged.
				if (t != null)
				{
					ManualSelectedIssueTools = t;
					// Pending becomes the number of selected entries, not their summed quantity.
					// Example: total 5, two selected gives pending 2 and available 3.
					PendingIssueQuantity = t.Count;
					AvailableQuantity = ToolDisplays.Sum(td => td.QuantityAvailable) - PendingIssueQuantity;
					UpdateQtyLabel();
					mDeviceInfo.CommandFactory.RefreshCommandCanExecute();

					// If clean stock covers the selection and none of the selected tools carries
					// statuses, the manual choice is not needed and is discarded.
					if (mAvailableCleanQuantity >= PendingIssueQuantity && 
					    !ManualSelectedIssueTools.Any(td => td.ToolStatusesCollection.Count > 0))
					{
						mNeedsChoice = false;
						ManualSelectedIssueTools = null;
					}
					else
						mNeedsChoice = true;
				}
			},
			"Manual issue selection required",
			certChecker: mCertChecker);

		tsvm.Launch();
	}

	public ICommand CancelIssueCommand { get; }

	private bool CancelIssueCommandCanExecute() => PendingIssueQuantity > 0;

	private void CancelIssueCommandExecute()
	{
		if (mNeedsChoice)
		{
			if (PendingIssueQuantity == 1) //special case where we can assume what they are cancelling by not asking them with the Issue Tool Select vm
			{
				mNeedsChoice = false;
				ManualSelectedIssueTools = null;
				_IssueCancelCommandExecute();
			}
			else
				LaunchIndividualToolSelectVM();
		}
		else
			_IssueCancelCommandExecute();
	}

	private void _IssueCancelCommandExecute()
	{
		mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BleepDown));

		PendingIssueQuantity = PendingIssueQuantity - 1;
		AvailableQuantity++;
		UpdateQtyLabel();
	}

	private void _IssueCommandExecute()
	{
		// Example: with clean quantity 2 and pending 2, the next press opens the dialog instead of
		// moving pending to 3.
		if (mNeedsChoice || mAvailableCleanQuantity <= PendingIssueQuantity)
		{
			LaunchIndividualToolSelectVM();
			return;
		}

		PendingIssueQuantity = PendingIssueQuantity + 1;
		AvailableQuantity--;

		mDeviceInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.BleepUp));
		UpdateQtyLabel();
	}
}
