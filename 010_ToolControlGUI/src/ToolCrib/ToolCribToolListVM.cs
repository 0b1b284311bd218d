/*
 * Shows the tool-crib tools as grouped rows, each SessionToolDisplay holding every ToolDisplay
 * that shares a master tool id, managed-out-of-box flag, primary grid data and description.
 * ToolsViewInit binds the collection view to SessionTools, so the filter methods receive groups
 * rather than single tools. Each tool change runs ToolRequestedRefresh, which moves the tool into
 * its matching group, drops empty groups and refreshes the list. Selection changes and tag scans
 * are passed on to a SessionToolChangeVM, which is also told about filter changes. The view filter
 * joins the base status filter from the left checkbox with a text search over the field picked in
 * the drop-down.
 */
using Database.DisplayClasses;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using System.ComponentModel;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.Filters;
using ToolControlSystem;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using ToolControlOperations;
using System.Windows;
using ToolControlReports;
using ToolControlGUI.Shared;
using Database;
using GuiShared.ViewModels;

#nullable enable
namespace ToolControlGUI.ToolCrib {
  public class ToolCribToolListVM : DelayedCommitToolDisplayListVM, IToolCribToolListVM, IStatusFilterButtons {

    /// <summary>
    /// Kept separately so groups created later in ToolRequestedRefresh get the employee passed to
    /// the constructor.
    /// </summary>
    private readonly WcfEmployee mResponsibleEmployee;
    public SessionToolChangeVM SessionToolChange { get; }
    public ToolCribToolListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId) : base(info, employee, deviceLocationId) {
      mResponsibleEmployee = employee;

      SupportsFilters = true;

      LeftFilterLabel = GUIStrings.ToolSummaryConditionsAndChangesHyperlink;
      RightFilterLabel = GUIStrings.ToolSummaryEmployeeHyperlink;

      LeftFilterToolTip = GUIStrings.FilterCheckBoxPreamble + "\n- " +
                          GUIStrings.Issued + "\n- " +
                          GUIStrings.Changed + "\n- " +
                          GUIStrings.Alerts + "\n- " +
                          GUIStrings.ManagedToolsOut;
      RightFilterToolTip = GUIStrings.FilterCheckBoxPreamble + "\n- " +
                          GUIStrings.Changed + " (" + GUIStrings.DuringSession + ")" + "\n- " +
                          GUIStrings.Issued + " (" + GUIStrings.CurrentEmployee + ")" + "\n- " +
                          GUIStrings.ManagedToolsOut + " (" + GUIStrings.CurrentEmployee + ")";
      SessionToolChange = new SessionToolChangeVM(info, employee);
      // SessionToolChange must exist before this line, because its UpdateFiltering method becomes
      // the filter-change callback.
      mFilterChangeCallback = SessionToolChange.UpdateFiltering;

      // Builds the first groups from the tools already loaded, using the same key as
      // GetGroupingInfo so later refreshes find these groups.
      SessionTools.AddRange(Tools.GroupBy(
        t => GetGroupingInfo(t)
      ).Select(gt => new SessionToolDisplay(
        gt.ToList(), employee, mInfo, mToolDisplayCache, (t) => {
          ToolRequestedRefresh(t);
        }
      )).ToList(), false);
      // Picks the default search field: the first grid column header, with Part Number added last,
      // that is also a drop-down choice. For example, headers Tag and Description map to indices 5
      // and 1, with Part Number last at 0, so 5 is chosen. If nothing matches, FirstOrDefault
      // yields 0, which is Part Number.
      IEnumerable<int> vals = Database.DisplayClasses.ToolDisplayFormatting.GetColumnHeaderList(
        info.UserDefinedFieldCache.GetUserDefinedFieldCache(ToolControlSystem.Enums.UserDefinedFieldTargets.Tool),
        mToolDisplayCache.DisplayFormattingParameters.Item1).Concat(new List<string> { GUIStrings.PartNumber }).Select(h => FilterDropDownChoices.IndexOf(h));
      SelectedFilterChoiceIndex = vals.FirstOrDefault(idx => idx >= 0);

      // The locked placeholder employee has no issued tools of its own, so the current-user filter
      // starts off for it; the ShowCurrentUser setter also sets the right checkbox.
      if (Employee.Id != EmployeeDefaults.EmployeeLocked.Id) {
        ShowCurrentUser = true;
      } else {
        ShowCurrentUser = false;
      }
      // If the left filter is already active, the list is refreshed directly here.
      if (!LeftFilterIsActive) {
        LeftFilterIsActive = true;
      } else {
        Refresh(false);
      }

      // Starts in return mode whenever at least one tool is issued to this employee.
      SessionToolChange.ReturnMode = Tools.Any(t => t.IsIssuedForEmployee(Employee.Id));
    }
    /// <summary>
    /// Runs on the UI thread because the collections and their default view are bound to the
    /// screen.
    /// </summary>
    protected override void ToolsViewInit() {
      ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() => {
        Tools = new ObservableCollectionRange<ToolDisplay>();
        SessionTools = new ObservableCollectionRange<SessionToolDisplay>();
        ToolsView = CollectionViewSource.GetDefaultView(SessionTools);
      });
    }
    /// <summary>
    /// Two tools share a group only when all four values are equal.
    /// </summary>
    private (int, bool, string, string) GetGroupingInfo(AbstractToolDisplay toolDisplay) {
      return (toolDisplay.MasterTool.Id, toolDisplay.IsManagedOutOfBox, toolDisplay.PrimaryGridData, toolDisplay.ToolDescriptionString);
    }
    private void ToolRequestedRefresh(ToolDisplay tool, bool deferListRefresh = false) {
      // Read before any regrouping, so the selection can follow the tool into its new group.
      bool isSelected = SelectedTool?.Tools.Any(t => t.Id == tool.Id) == true;
      var filteredSessionTools = SessionTools.Where(st => st.MasterTool.Id == tool.ToolInfo.MasterToolID).ToList();
      // A deactivated tool is removed from every group of its master tool and added to none.
      if (tool.ToolInfo.Deactivated) {
        filteredSessionTools.ForEach(st => {
          st.RemoveToolId(tool.Id);
        });
      } else {
        SessionToolDisplay? oldSessionTool = null;
        var newInfo = GetGroupingInfo(tool);
        // The first group whose key matches is kept as the tool's home, and the tool's id is taken
        // out of every other group. This covers a tool whose description or box state changed.
        foreach (var sessionTool in filteredSessionTools) {
          if (oldSessionTool == null) {
            var groupInfo = GetGroupingInfo(sessionTool);
            if (newInfo.Item1 == groupInfo.Item1 && newInfo.Item2 == groupInfo.Item2 && newInfo.Item3 == groupInfo.Item3 && newInfo.Item4 == groupInfo.Item4) {
              oldSessionTool = sessionTool;
              continue;
            }
          }
          sessionTool.RemoveToolId(tool.Id);
        }

        // With no matching group, a new one is made. An existing group that has the same id but
        // not this instance has the old entry swapped for the new one.
        if (oldSessionTool == null) {
          oldSessionTool = new SessionToolDisplay(tool, mResponsibleEmployee, mInfo, mToolDisplayCache,
            t => ToolRequestedRefresh(t)
          );
          SessionTools.Add(oldSessionTool);
        } else if (!oldSessionTool.Tools.Contains(tool)) {
          oldSessionTool.RemoveToolId(tool.Id);
          oldSessionTool.AddTool(tool);
        }
        if (isSelected) {
          SelectedTool = oldSessionTool;
        }
        HandleChildrenWhenParentChanges(tool);
      }
      SessionToolChange.Refresh(tool);
      // Groups left empty by the moves are removed in a single ModifyCollection call.
      var emptySessionTools = SessionTools.Where(st => st.Tools.Count == 0).ToList();
      if (emptySessionTools.Count > 0) {
        SessionTools.ModifyCollection(items => emptySessionTools.ForEach(st => items.Remove(st)));
      }
      // Callers adding many tools pass deferListRefresh so the list is refreshed once rather than
      // once per tool.
      if (!deferListRefresh) {
        Refresh(false);
      }
    }
    /// <summary>
    /// Tries an exact, case-sensitive match on a single tool's tag first. After that it tries a
    /// case-insensitive match on master tool tags, which can hit several groups. It returns false
    /// when neither matches.
    /// </summary>
    public bool CheckForTagScan(String scannedTag) {
      ToolDisplay? scannedTool = Tools.FirstOrDefault(t => String.Equals(t.ToolInfo.Tag, scannedTag));
      if (scannedTool != null) {
        SelectedTool = SessionTools.FirstOrDefault(st => st.Tools.Contains(scannedTool));
        SessionToolChange.ToolScanned(scannedTool);
        return true;
      }
      var sessionTools = SessionTools.Where(st => string.Equals(st.MasterTool.Tag, scannedTag, StringComparison.OrdinalIgnoreCase)).ToList();
      if (sessionTools.Count > 0) {
        SelectedTool = SessionToolChange.SessionToolScanned(sessionTools);
        return true;
      }
      return false;
    }
    /// <summary>
    /// Opens the commit overlay for this device's tool id.
    /// </summary>
    protected override void LaunchDeviceStatus() {
      new CommitToolOverlayVM(mInfo, mInfo.CurrentEmployee, mDeviceToolId, false, true).Launch();
    }


    public ObservableCollectionRange<SessionToolDisplay> SessionTools { get; private set; }
    private SessionToolDisplay? mSelectedTool = null;
    /// <summary>
    /// Only a real change raises PropertyChanged, and SessionToolChange is told on a background
    /// task.
    /// </summary>
    public SessionToolDisplay? SelectedTool {
      get => mSelectedTool;
      set {
        if (mSelectedTool != value) {
          mSelectedTool = value;
          OnPropertyChanged(nameof(SelectedTool));
          ThreadHelper.BackgroundTaskWithExceptionLoggingAsync(() => SessionToolChange.ChangeSelection(mSelectedTool));
        }
      }
    }
    protected override void AddToolCallbacksWithRefresh(ToolDisplay tool, bool deferListRefresh) {
      AddToolCallbacks(tool);
      ToolRequestedRefresh(tool, deferListRefresh);
    }

    /// <summary>
    /// Mirrors LeftFilterIsActive so the view filter does not read the base property on every item.
    /// </summary>
    private bool mShowConditionsAndChangesFilter = true;
    /// <summary>
    /// The order matters: the constructor and FilterTextSearch work with indices into this list.
    /// </summary>
    public override List<string> FilterDropDownChoices { get; } = new List<string> { 
      GUIStrings.PartNumber,
      GUIStrings.Description,
      GUIStrings.Employee,
      GUIStrings.WorkLocation,
      GUIStrings.WorkOrder,
      GUIStrings.Tag,
      GUIStrings.CustomerId,
      GUIStrings.SerialNumber };
    /// <summary>
    /// The employee checkbox is shown only while the left filter is on.
    /// </summary>
    protected override void OnLeftFilterChanged() {
      mShowConditionsAndChangesFilter = LeftFilterIsActive;
      RightFilterIsVisible = LeftFilterIsActive;
      Refresh(false);
    }
    /// <summary>
    /// Only the view is re-filtered here, not the full Refresh that the left filter does.
    /// </summary>
    protected override void OnRightFilterChanged() {
      ShowCurrentUser = RightFilterIsActive;
      ToolControlOperations.BaseThreadHelper.RefreshOnUIThread(ToolsView, true);
    }
    /// <summary>
    /// Sets the right checkbox from the value the base stored, so both stay in step.
    /// </summary>
    public override bool ShowCurrentUser {
      get => base.ShowCurrentUser;
      set {
        base.ShowCurrentUser = value;
        RightFilterIsActive = base.ShowCurrentUser;
      }
    }


    /// <summary>
    /// While the conditions filter is on, changed groups skip the base status filter and are always
    /// kept. While it is off, no status filter applies, and the text search always runs.
    /// </summary>
    protected override bool ToolsViewFilter(object item) {
      var sessionToolDisplay = item as SessionToolDisplay;
      if (mShowConditionsAndChangesFilter && !sessionToolDisplay!.IsChanged) {
        if (!base.ToolsViewFilter(item)) {
          return false;
        }
      }
      return FilterTextSearch(sessionToolDisplay);
    }
    protected override bool FilterTextSearch(IToolDisplay item) => FilterTextSearch(item as SessionToolDisplay);
    /// <summary>
    /// A blank filter text passes every group. Otherwise the strings for the chosen field are
    /// collected, with employees and locations deduplicated by id, and each is checked as a
    /// case-insensitive substring. For example, filter text "drill" against the description
    /// "Cordless Drill" finds IndexOf 9, so the group passes.
    /// </summary>
    private bool FilterTextSearch(SessionToolDisplay? sessionToolDisplay) {
      if (String.IsNullOrWhiteSpace(FilterText)) {
        return true;
      }
      List<String> strings = new List<string>();
      if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.PartNumber)) {
        strings.Add(sessionToolDisplay!.MasterTool.PartNumber!);
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Description)) {
        strings.Add(sessionToolDisplay!.MasterTool.Description!);
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Employee)) {
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => t.IssuedTool != null).Select(t => t.IssuedTool!.Employee).GroupBy(e => e.Id).Select(e => e.First().DisplayName).ToList());
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.WorkLocation)) {
        // Both specific and generic issue locations are searched.
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => t.IssuedTool?.Location != null).Select(t => t.IssuedTool!.Location!).GroupBy(l => l.Id).Select(l => l.First().Name).ToList());
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => t.IssuedTool?.LocationGeneric != null).Select(t => t.IssuedTool!.LocationGeneric!).GroupBy(g => g.Id).Select(g => g.First().Name).ToList());
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.WorkOrder)) {
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => !string.IsNullOrEmpty(t.IssuedTool?.WorkOrder)).Select(t => t.IssuedTool!.WorkOrder!).ToList());
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.Tag)) {
        // Tag searches cover the master tool's tag as well as each tool's own tag.
        if (!string.IsNullOrEmpty(sessionToolDisplay!.MasterTool.Tag)) {
          strings.Add(sessionToolDisplay!.MasterTool.Tag!);
        }
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => !string.IsNullOrEmpty(t.ToolInfo.Tag)).Select(t => t.ToolInfo.Tag!).ToList());
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.CustomerId)) {
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => !string.IsNullOrEmpty(t.ToolInfo.CustomerID)).Select(t => t.ToolInfo.CustomerID!).ToList());
      } else if (SelectedFilterChoiceIndex == FilterDropDownChoices.IndexOf(GUIStrings.SerialNumber)) {
        strings.AddRange(sessionToolDisplay!.Tools.Where(t => !string.IsNullOrEmpty(t.ToolInfo.SerialNumber)).Select(t => t.ToolInfo.SerialNumber!).ToList());
      } else {
        // An index that matches none of the known choices throws instead of passing every group.
        throw new NotImplementedException("Option " + FilterDropDownChoices[SelectedFilterChoiceIndex] + " is not valid ");
      }
      return strings.Any(s => s.IndexOf(FilterText!, StringComparison.OrdinalIgnoreCase) >= 0);
    }

  }
}
