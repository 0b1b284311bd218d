/*
 * View model for one session tool: it tracks the selected tool and mirrors its issuing and
 * returning totals. It keeps a sorted, grouped view of that tool's instances and turns scans into
 * issue, return or cancel actions with sound feedback. ChangeSelection sets SessionTool and
 * rebuilds the instance list through Refresh, and UpdateFiltering regroups the existing instances
 * through UseFilterGrouping. ReturnMode flips the group sort order and decides how non-durable
 * scans act. ToolScanned handles a single scanned tool, while SessionToolScanned picks at most one
 * session tool from a list of candidates.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Data;
using System.Windows.Input;
using Common;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using static ToolControlOperations.BaseThreadHelper;
using ToolControlGUI.MasterTools;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.ToolCrib
{
    /// <summary>
    /// Binds a selected SessionToolDisplay to the tool-crib screen, with filter-aware grouping of
    /// its instances and scan handling on behalf of one responsible employee.
    /// </summary>
    public class SessionToolChangeVM : NotifyPropertyChangedBase
    {
        private readonly IDisplayManagerInfo mInfo;
        private readonly WcfEmployee mResponsibleEmployee;
        private SessionToolDisplay mSessionTool;
        /// <summary>
        /// Item1 is the filter text and Item2 is the field label; UseFilterGrouping compares Item2
        /// with the GUIStrings labels and searches the tool's value for Item1.
        /// </summary>
        private (string, string) mFilterData;
        private ObservableCollectionRange<ToolInstanceDisplay> mTools;
        /// <summary>
        /// Backing field of ReturnMode; it is only written through the property so the sort and
        /// sound side effects always run.
        /// </summary>
        private bool mReturnMode;
        public SessionToolChangeVM(IDisplayManagerInfo info, WcfEmployee responsibleEmployee)
        {
            mInfo = info;
            mResponsibleEmployee = responsibleEmployee;

            // The collection and its default view are built inside the UI-thread call because WPF
            // collection views are tied to the dispatcher thread that owns them.
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                mTools = new();
                ToolInstancesCollectionView = CollectionViewSource.GetDefaultView(mTools);
                // DeferRefresh holds back the view refresh until the block ends, so the sort and
                // the grouping are applied in one pass.
                using (ToolInstancesCollectionView.DeferRefresh())
                {
                    // Groups are labelled by DisplayName but ordered by the label Id, ascending;
                    // ReturnModeChanged later swaps this sort for ascending or descending on the
                    // same path.
                    ToolInstancesCollectionView.SortDescriptions.Add(new(nameof(ToolInstanceDisplay.GroupingLabel) + "." + nameof(ToolInstanceDisplay.GroupingLabel.Id), ListSortDirection.Ascending));
                    var propertyGroupDesc = new PropertyGroupDescription(nameof(ToolInstanceDisplay.GroupingLabel) + "." + nameof(ToolInstanceDisplay.GroupingLabel.DisplayName));
                    ToolInstancesCollectionView.GroupDescriptions.Add(propertyGroupDesc);
                }
            });

            IdCard = new MasterToolIdCardVM(info);
            // The toggle has no guard, so it can always run and simply inverts ReturnMode, which
            // then re-sorts the view and plays the mode sound.
            ReturnModeToggleCommand = new AdvancedCommand(
                errorHandlerFactory: info.ErrorHandlerFactory,
                location: ConditionLocations.AtInventoryPointOfUse,
                handlerTypeOverride: HandlerType.DisplayOverlay_Background)
            {
                ExecuteDelegate = x =>
                {
                    ReturnMode = !ReturnMode;
                },
                CanExecuteDelegate = x =>
                {
                    return true;
                },
            };
        }
        public SessionToolDisplay SessionTool
        {
            get => mSessionTool;
            private set
            {
                // The handler on the previous tool is removed first so its later quantity changes
                // stop raising notifications on this view model.
                RemovePropertyChangeHandler(mSessionTool);
                mSessionTool = value;
                // The view's quantity boxes follow the selected tool's issuing and returning totals.
                AddPropertyChangeHandler(mSessionTool, (s, e) =>
                {
                    if (e.PropertyName == nameof(SessionToolDisplay.QuantityIssuing))
                        OnPropertyChanged(nameof(IssuingQuantity));
                    else if (e.PropertyName == nameof(SessionToolDisplay.QuantityReturning))
                        OnPropertyChanged(nameof(ReturningQuantity));
                });
                // All three names are raised because both quantity getters now read from the new
                // tool, or fall back to zero when it is null.
                OnPropertyChanged(nameof(SessionTool));
                OnPropertyChanged(nameof(IssuingQuantity));
                OnPropertyChanged(nameof(ReturningQuantity));
            }
        }

        /// <summary>
        /// How many of the selected tool are being issued in this session; typing a total issues
        /// or cancels copies until it is reached. Zero while no tool is selected.
        /// </summary>
        public decimal IssuingQuantity
        {
            get => SessionTool?.QuantityIssuing ?? decimal.Zero;
            set
            {
                if (SessionTool != null)
                    SessionTool.QuantityIssuing = value;
            }
        }

        /// <summary>
        /// How many of the selected tool are being returned in this session; typing a total
        /// returns or cancels returns until it is reached. Zero while no tool is selected.
        /// </summary>
        public decimal ReturningQuantity
        {
            get => SessionTool?.QuantityReturning ?? decimal.Zero;
            set
            {
                if (SessionTool != null)
                    SessionTool.QuantityReturning = value;
            }
        }
        public MasterToolIdCardVM IdCard { get; }
        public void ChangeSelection(SessionToolDisplay tool)
        {
            SessionTool = tool;
            // A null tool passes -1 to the id card; otherwise the card follows the master tool's
            // Id.
            IdCard.ChangeSelectionId(tool?.MasterTool.Id ?? -1);
            // Passing null forces Refresh to rebuild the instance list whatever master tool it
            // belongs to.
            Refresh(null);
        }
        public void UpdateFiltering((string, string) filterData)
        {
            // The filter is stored before regrouping because UseFilterGrouping reads mFilterData
            // for every instance.
            mFilterData = filterData;
            foreach (var toolInstanceDisplay in mTools)
            {
                // Each existing instance recomputes its label in place rather than being rebuilt,
                // and the view is then refreshed on the UI thread so the new groups take effect.
                toolInstanceDisplay.GroupingLabel = toolInstanceDisplay.GetGroupingLabel(UseFilterGrouping(toolInstanceDisplay.Tool));
            }
            ThreadHelper.RefreshOnUIThread(ToolInstancesCollectionView, true);
        }
        public void Refresh(ToolDisplay tool)
        {
            // With no selection nothing is rebuilt, and the list keeps whatever instances it last
            // held.
            if (SessionTool == null)
            {
                return;
            }
            // A change to some other master tool is ignored. For example, a selected master Id of
            // 7 and tool.ToolInfo.MasterToolID of 9 leaves the list as it is.
            if (tool == null || SessionTool.MasterTool.Id == tool.ToolInfo.MasterToolID)
            {
                // The whole list is replaced, and each instance is created with the current filter
                // grouping so that it lands in the right group.
                mTools.ClearAndAddRange(SessionTool?.Tools.Select(t => new ToolInstanceDisplay(mInfo, t, mResponsibleEmployee, UseFilterGrouping(t))).ToList());
            }
        }
        public bool UseFilterGrouping(ToolDisplay toolDisplay)
        {
            // If either the filter text or the field is empty, no filter grouping is applied.
            if (string.IsNullOrEmpty(mFilterData.Item1) || string.IsNullOrEmpty(mFilterData.Item2))
            {
                return false;
            }
            // Part number and description filters turn on filter grouping for every tool without
            // testing the tool's own value.
            if (mFilterData.Item2.Equals(GUIStrings.PartNumber))
            {
                return true;
            }
            if (mFilterData.Item2.Equals(GUIStrings.Description))
            {
                return true;
            }
            // The other fields match with a plain, case-sensitive Contains, so a missing value
            // counts as no match. For example, field Tag with text "AB" matches a master tag of
            // "XABY".
            if (mFilterData.Item2.Equals(GUIStrings.Tag) && (toolDisplay.MasterTool.Tag?.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            if (mFilterData.Item2.Equals(GUIStrings.Employee) && (toolDisplay.IssuedTool?.Employee?.DisplayName.Contains(mFilterData.Item1) ?? false))
            {
                return true; // filtering on an empty employee with a status label would not make sense, don't have to worry about it
            }
            if (mFilterData.Item2.Equals(GUIStrings.WorkLocation) && (toolDisplay.IssuedTool?.Location?.Name.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            if (mFilterData.Item2.Equals(GUIStrings.WorkOrder) && (toolDisplay.IssuedTool?.WorkOrder?.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            // Tag is tested a second time against the instance's own tag, so a match on either the
            // master tag or the instance tag is enough.
            if (mFilterData.Item2.Equals(GUIStrings.Tag) && (toolDisplay.ToolInfo.Tag?.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            if (mFilterData.Item2.Equals(GUIStrings.CustomerId) && (toolDisplay.ToolInfo.CustomerID?.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            if (mFilterData.Item2.Equals(GUIStrings.SerialNumber) && (toolDisplay.ToolInfo.SerialNumber?.Contains(mFilterData.Item1) ?? false))
            {
                return true;
            }
            // Any other field label, or a value that does not match, leaves the tool out of filter
            // grouping.
            return false;
        }
        public ICollectionView ToolInstancesCollectionView { get; private set; }
        public void ToolScanned(ToolDisplay tool)
        {
            // Without a responsible employee, every scan is ignored silently.
            if (mResponsibleEmployee == null)
            {
                return;
            }
            // For a durable tool the action depends on its current state, tried in this order:
            // cancel an issue, cancel a return, return, issue one if any are available, or else
            // play the unavailable sound.
            if (tool.MasterTool.IssueBehavior.IsDurable())
            {
                if (tool.CanCancelIssue())
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolCancelIssue));
                    tool.IssueCancel(0);
                }
                else if (tool.CanCancelReturn()) // must come after contexts where tool is currently issued
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolCancelReturn));
                    tool.ReturnCancel(1);
                }
                else if (tool.CanReturn())
                {
                    tool.Return(null);
                }
                else if (tool.QuantityAvailable > 0)
                {
                    tool.IssueOne(mResponsibleEmployee, mInfo.EventInfo);
                }
                else
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolIssueUnavailable));
                }
                return;
            }
            // Non-durable tools do not toggle by state; ReturnMode alone decides whether a scan
            // returns one or issues one.
            if (ReturnMode)
            {
                if (tool.CanReturn())
                {
                    tool.Return(null);
                }
                else
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolReturnWrong));
                }
            }
            else
            {
                if (tool.QuantityAvailable > 0)
                {
                    tool.IssueOne(mResponsibleEmployee, mInfo.EventInfo); // handling exactly one step at a time
                }
                else
                {
                    mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolIssueUnavailable));
                }
            }
        }
        /// <summary>
        /// In return mode the candidates are the issued session tools, and in issue mode those with
        /// a quantity available. Only a single candidate is acted on; zero or several candidates
        /// just play a sound.
        /// </summary>
        public SessionToolDisplay SessionToolScanned(List<SessionToolDisplay> sessionTools)
        {
            SessionToolDisplay sessionTool = null;
            if (ReturnMode)
            {
                var possibleReturns = sessionTools.Where(st => st.IsIssued).ToList();
                switch (possibleReturns.Count)
                {
                    case 0:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolReturnWrong));
                        break;
                    case 1:
                        sessionTool = possibleReturns.First();
                        sessionTool.Return(mResponsibleEmployee);
                        break;
                    default:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolReturnAmbiguous));
                        break;
                }
            }
            else
            {
                var possibleIssues = sessionTools.Where(st => st.QuantityAvailable > 0).ToList();
                switch (possibleIssues.Count)
                {
                    case 0:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolIssueUnavailable));
                        break;
                    case 1:
                        sessionTool = possibleIssues.First();
                        sessionTool.Issue(mResponsibleEmployee);
                        break;
                    default:
                        mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ToolIssueAmbiguous));
                        break;
                }
            }
            // The acted-on tool wins; failing that, the first tool not managed out of box, then
            // the first one that is. For example, an ambiguous issue over [out-of-box A, boxed B]
            // returns B, and an empty list returns null.
            return sessionTool ?? sessionTools.FirstOrDefault(st => !st.IsManagedOutOfBox) ?? sessionTools.FirstOrDefault(st => st.IsManagedOutOfBox);
        }
        public bool ReturnMode
        {
            get => mReturnMode;
            set
            {
                // There is no equality check, so assigning the same value still re-sorts the view
                // and plays the mode sound again.
                mReturnMode = value;
                ReturnModeChanged();
                OnPropertyChanged("ReturnMode");
            }
        }
        public ICommand ReturnModeToggleCommand { get; }
        private void ReturnModeChanged()
        {
            // The initial value is only a placeholder that both branches overwrite before the
            // sound is published.
            var soundFile = new SoundFiles();
            ThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                // The old direction is cleared first; otherwise the new SortDescription would be
                // added as a secondary sort behind the old one.
                ToolInstancesCollectionView.SortDescriptions.Clear();
                if (ReturnMode)
                {
                    // Descending order by label Id puts the groups in reverse order while return
                    // mode is on.
                    ToolInstancesCollectionView.SortDescriptions.Add(new(nameof(ToolInstanceDisplay.GroupingLabel) + "." + nameof(ToolInstanceDisplay.GroupingLabel.Id), ListSortDirection.Descending));
                    soundFile = SoundFiles.ToolReturnMode;
                }
                else
                {
                    ToolInstancesCollectionView.SortDescriptions.Add(new(nameof(ToolInstanceDisplay.GroupingLabel) + "." + nameof(ToolInstanceDisplay.GroupingLabel.Id), ListSortDirection.Ascending));
                    soundFile = SoundFiles.ToolIssueMode;
                }
            });
            // The mode sound is published through the event manager for both modes, after the sort
            // change has been requested.
            mInfo.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(soundFile));
        }
    }
}
