/*
 * Overlay for choosing an employee, built on the filtered selector base. It supplies the employee
 * title and the condition location used by its cancel command. Its filter list is an
 * EmployeeFilterVM, which leaves out deactivated employees because the include flag keeps its
 * default.
 */
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Employees
{
    public class EmployeeSelectorOverlayVM : AbstractFilteredSelectorOverlayVM
    {
        public override string Title => GUIStrings.Employee;

        public EmployeeSelectorOverlayVM(IDisplayManagerInfo info, System.Action<IScreenObject> callback) : base(info, callback) { }
        protected override ConditionLocations ConditionLocation_CancelCommand => ConditionLocations.AdminClient_EmployeeSelectorOverlay_CancelCommand_Execute_autoSetContent;
        protected override AbstractComboBoxFilterVM GetMakeFilter(System.Action changeCallback) => new EmployeeFilterVM(Info, changeCallback);
    }
}
