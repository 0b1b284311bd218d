/*
 * Per-tool view model that wraps a ToolDisplay for a responsible employee. It exposes issue,
 * return, cancel and quantity-step commands that mostly forward to ToolDisplay, a grouping label
 * based on whether and to whom the tool is issued, and a ConditionViewCondition recomputed
 * whenever the tool raises its changed callback. The constructor registers OnToolChanged under the
 * key "ToolInstanceDisplay", replacing any earlier registration under that key. Dispose removes
 * that registration only while it still points at this instance's handler. The edit command opens
 * a SessionToolOverlayVM for Info.CurrentEmployee, while issuing is recorded against the
 * responsible employee.
 */
using Common;
using GuiShared;
using GuiShared.ViewModels;
using System;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public class ToolInstanceDisplay : NotifyPropertyChangedBase, IDisposable
    {
        /// <summary>
        /// The employee new issues are made for; GetGroupingLabel also compares it with the issued
        /// tool's EmployeeId.
        /// </summary>
        private readonly WcfEmployee mResponsibleEmployee;

        /// <summary>
        /// The constructor does not call OnToolChanged, so this keeps the enum's default until the
        /// tool first reports a change.
        /// </summary>
        private ToolControlSystem.Enums.ConditionViewTypes mConditionViewCondition;

        public ToolInstanceDisplay(IDisplayManagerInfo info, ToolDisplay tool, WcfEmployee responsibleEmployee, bool useFilterGrouping = false)
        {
            Info = info;
            mResponsibleEmployee = responsibleEmployee;

            Tool = tool;
            // Removing first lets the Add succeed when an earlier instance already registered for
            // this tool; this instance's handler takes over the key.
            Tool.ChangedCallbacks.Remove("ToolInstanceDisplay");
            Tool.ChangedCallbacks.Add("ToolInstanceDisplay", OnToolChanged);

            // Computed once here; OnToolChanged does not recompute it, and callers can replace it
            // through the public setter.
            GroupingLabel = GetGroupingLabel(useFilterGrouping);

            // Edit is always enabled and opens a separate session overlay for this tool.
            EditInstanceCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceEditCommand, HandlerType.DisplayOverlay)
            {
                CanExecuteDelegate = x => true,
                ExecuteDelegate = x => EditInstanceCommandExecute()
            };

            IssueCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceIssueCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => IssueCommandExecute(),
                CanExecuteDelegate = x => IssueCommandCanExecute()
            };

            IssueCancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceIssueCancelCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => IssueCancelCommandExecute(),
                CanExecuteDelegate = x => IssueCancelCommandCanExecute()
            };

            ReturnCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceReturnCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => ReturnCommandExecute(),
                CanExecuteDelegate = x => ReturnCommandCanExecute()
            };

            ReturnCancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceReturnCancelCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => ReturnCancelCommandExecute(),
                CanExecuteDelegate = x => ReturnCancelCommandCanExecute()
            };

            QuantityIssuedUpCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceQuantityIssuedUpCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => QuantityIssuedUpCommandExecute(),
                CanExecuteDelegate = x => QuantityIssuedUpCommandCanExecute()
            };

            QuantityIssuedDownCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceQuantityIssuedDownCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => QuantityIssuedDownCommandExecute(),
                CanExecuteDelegate = x => QuantityIssuedDownCommandCanExecute()
            };

            QuantityReturnedUpCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceQuantityReturnedUpCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => QuantityReturnedUpCommandExecute(),
                CanExecuteDelegate = x => QuantityReturnedUpCommandCanExecute()
            };

            QuantityReturnedDownCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ToolControlSystem.Enums.ConditionLocations.InstanceQuantityReturnedDownCommand, HandlerType.DisplayOverlay)
            {
                ExecuteDelegate = x => QuantityReturnedDownCommandExecute(),
                CanExecuteDelegate = x => QuantityReturnedDownCommandCanExecute()
            };
        }

        public IDisplayManagerInfo Info { get; }

        public ToolDisplay Tool { get; }

        #region Edit Instance Command

        public ICommand EditInstanceCommand { get; }

        private void EditInstanceCommandExecute()
        {
            new SessionToolOverlayVM(Info, Info.CurrentEmployee, Tool).Launch();
        }

        #endregion Edit Instance Command

        #region Issue Command

        public ICommand IssueCommand { get; }

        private void IssueCommandExecute()
        {
            CreateIssuedTool();
        }

        private bool IssueCommandCanExecute()
        {
            // Issuing is allowed only for a tool that is not issued and has no preexisting issue.
            return (Tool.IsIssued == false) && (Tool.PreexistingIssue == false);
        }

        #endregion Issue Command

        #region Issue Cancel Command

        public ICommand IssueCancelCommand { get; }

        private void IssueCancelCommandExecute()
        {
            Tool.IssueCancel(0);
        }

        private bool IssueCancelCommandCanExecute()
        {
            return Tool.CanCancelIssue();
        }

        #endregion Issue Cancel Command

        #region Return Command

        public ICommand ReturnCommand { get; }

        private void ReturnCommandExecute()
        {
            // Return works by setting the adjusted issued quantity to zero, not by calling a
            // ToolDisplay method.
            Tool.AdjustedIssuedQuantity = 0;
        }

        private bool ReturnCommandCanExecute()
        {
            // Applies only to an issued tool whose issue is preexisting, the opposite of the
            // PreexistingIssue condition that Issue requires.
            return (Tool.IsIssued == true) && (Tool.PreexistingIssue == true);
        }

        #endregion Return Command

        #region Return Cancel Command

        public ICommand ReturnCancelCommand { get; }

        private void ReturnCancelCommandExecute()
        {
            Tool.ReturnCancel(1);
        }

        private bool ReturnCancelCommandCanExecute()
        {
            return Tool.CanCancelReturn();
        }

        #endregion Return Cancel Command

        #region Quantity Issued Up Command

        public ICommand QuantityIssuedUpCommand { get; }

        private void QuantityIssuedUpCommandExecute()
        {
            // The up step doubles as the first issue. When nothing is issued yet, it creates the
            // issue; otherwise it defers to the tool's own increment if that is allowed.
            if (IssueCommandCanExecute())
            {
                CreateIssuedTool();
            }
            else if (Tool.QuantityIssuedUpCanExecute())
            {
                Tool.QuantityIssuedUpExecute();
            }
        }

        private bool QuantityIssuedUpCommandCanExecute()
        {
            // Mirrors the two branches of the execute method, so the button is enabled only when
            // one of them would run.
            return IssueCommandCanExecute() || Tool.QuantityIssuedUpCanExecute();
        }

        #endregion Quantity Issued Up Command

        #region Quantity Issued Down Command

        public ICommand QuantityIssuedDownCommand { get; }

        private void QuantityIssuedDownCommandExecute()
        {
            Tool.QuantityIssuedDownExecute();
        }

        private bool QuantityIssuedDownCommandCanExecute()
        {
            return Tool.QuantityIssuedDownCanExecute();
        }

        #endregion Quantity Issued Down Command

        #region Quantity Returned Up Command

        public ICommand QuantityReturnedUpCommand { get; }

        private void QuantityReturnedUpCommandExecute()
        {
            // Bounds come only from the CanExecute checks. With an adjusted issued quantity of 3,
            // up moves the return count 0→1→2→3 and then disables; down disables at 0.
            Tool.QuantityToReturn++;
        }

        private bool QuantityReturnedUpCommandCanExecute()
        {
            // Partial returns apply only to ReturnableConsumable tools, and never more than the
            // adjusted issued quantity.
            return ((Tool.MasterTool.IssueBehavior == ToolControlSystem.Enums.IssueBehavior.ReturnableConsumable)
                    && (Tool.AdjustedIssuedQuantity > Tool.QuantityToReturn));
        }

        #endregion Quantity Returned Up Command

        #region Quantity Returned Down Command

        public ICommand QuantityReturnedDownCommand { get; }

        private void QuantityReturnedDownCommandExecute()
        {
            Tool.QuantityToReturn--;
        }

        private bool QuantityReturnedDownCommandCanExecute()
        {
            return ((Tool.MasterTool.IssueBehavior == ToolControlSystem.Enums.IssueBehavior.ReturnableConsumable)
                    && (Tool.QuantityToReturn > 0));
        }

        #endregion Quantity Returned Down Command

        /// <summary>
        /// Creates a new issued tool instance from the tool instance here.
        /// </summary>
        public void CreateIssuedTool()
        {
            // The issue is recorded for mResponsibleEmployee with the current event info.
            Tool.IssueOne(mResponsibleEmployee, Info.EventInfo);
        }

        #region Group Label

        public NameId GroupingLabel { get; set; }

        /// <summary>
        /// Codes are 0 available, 1 available in a kit, 2 issued to another employee, and 3 issued
        /// to the responsible employee. Filter grouping adds 4, so filtered groups use 4–7 and
        /// never collide with unfiltered ones. For example, a tool issued to the responsible
        /// employee with filtering gives 7 and the Filtered prefix before Issued(name).
        /// </summary>
        public NameId GetGroupingLabel(bool useFilterGrouping)
        {
            var filter = GUIStrings.Filtered + @": ";
            string categoryString;
            int grouping;

            // capture the default grouping to compare it to the selected sessions issued tool
            // no sessions issued tool, show "Available"
            if ((Tool.IssuedTool == null)
                || (Tool.IssuedTool.IssuedTool.Quantity == 0))
            {
                if (Tool.IsInKit)
                {
                    grouping = 1;
                    categoryString = GUIStrings.Kit + " - " + GUIStrings.QuantityAvailable;
                }
                else
                {
                    grouping = 0;
                    categoryString = GUIStrings.QuantityAvailable;
                }
            }
            // this employee has an issued tool, show "Issued(Employee Name)"
            else if (Tool.IssuedTool.IssuedTool.EmployeeId == mResponsibleEmployee.Id)
            {
                grouping = 3;
                categoryString = GUIStrings.Issued + @"(" + mResponsibleEmployee.DisplayName + @")";
            }
            // anotherEmployee has an issued tool, show "Issued"
            else
            {
                grouping = 2;
                categoryString = GUIStrings.Issued;
            }

            string groupString;
            if (useFilterGrouping)
            {
                grouping += 4;
                groupString = filter + categoryString;
            }
            else
            {
                groupString = categoryString;
            }

            return new NameId(grouping, groupString);
        }

        #endregion Group Label

        #region Tool Status

        public ToolControlSystem.Enums.ConditionViewTypes ConditionViewCondition
        {
            get => mConditionViewCondition;
            private set
            {
                // Raises a notification only on an actual change, so repeated tool callbacks with
                // the same result stay quiet.
                if (value != mConditionViewCondition)
                {
                    mConditionViewCondition = value;
                    OnPropertyChanged(nameof(ConditionViewCondition));
                }
            }
        }

        private void OnToolChanged(ToolDisplay tool)
        {
            // The new condition is derived from the tool's status, out-of-box, issue and
            // maintenance flags, with the last three inputs fixed to false.
            var isMaintenanceAlerted = tool.IsStatusAlerted;
            var returnableOut = tool.IsIssuedReturnable;
            var expendableOut = tool.IsIssuedNonReturnable;

            // Update the Condition View
            ConditionViewCondition = ToolControlSystem.ConditionViewHelper.UpdateConditionView(isMaintenanceAlerted, tool.IsManagedOutOfBox, returnableOut, expendableOut,
                tool.IsMaintenanceAlerted, tool.IsMaintenanceWarned, false, false, false);
        }

        #endregion Tool Status

        /// <summary>
        /// Only detaches the tool callback; the commands and the tool itself are left as they are.
        /// </summary>
        public void Dispose()
        {
            // Matches the key used in the constructor. The callback is removed only while it is
            // still this instance's, so a newer instance for the same tool stays hooked.
            if (Tool.ChangedCallbacks.TryGetValue(@"ToolInstanceDisplay", out var callback) && callback == OnToolChanged)
            {
                Tool.ChangedCallbacks.Remove(@"ToolInstanceDisplay");
            }
        }
    }
}
