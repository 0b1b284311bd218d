/*
 * A delayed-commit tool list for a portal transaction. Each tool gets a ChangedCallbacks entry
 * keyed by this class's name, both at construction and when added later. A change forwards the
 * tool to the supplied callback and then refreshes the list. Dispose removes the entries by the
 * same key.
 */
using System;
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Portal
{
    public class PortalTransactionToolListVM : DelayedCommitToolDisplayListVM
    {
        private Action<ToolDisplay> mToolUpdatedCallback = null;

        public PortalTransactionToolListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId, Action<ToolDisplay> toolUpdatedCallback)
            : base(info, employee, deviceLocationId)
        {
            mToolUpdatedCallback = toolUpdatedCallback;
            foreach (ToolDisplay tool in Tools)
            {
                // The constructor only covers tools already present in the base list; tools added
                // later are registered by AddToolCallbacksWithRefresh.
                tool.ChangedCallbacks.Add(nameof(PortalTransactionToolListVM), ToolRequestedRefresh);
            }
            // The current user is shown unless the employee is the locked default employee.
            this.ShowCurrentUser = Employee.Id != GuiShared.EmployeeDefaults.EmployeeLocked.Id;
            this.Refresh(false);
        }

        public override void Dispose()
        {
            foreach (ToolDisplay tool in Tools)
            {
                tool.ChangedCallbacks.Remove(nameof(PortalTransactionToolListVM));
            }
            base.Dispose();
        }

        void ToolRequestedRefresh(ToolDisplay tool)
        {
            mToolUpdatedCallback?.Invoke(tool);
            Refresh(false);
        }

        public void ReloadTool(int toolId)
        {
            // Wraps the single id in a list and passes true to the base class's tool update
            // handler.
            OnToolUpdateEvent(new List<int> { toolId }, true);
        }

        protected override void AddToolCallbacksWithRefresh(ToolDisplay tool, bool deferListRefresh)
        {
            base.AddToolCallbacks(tool);
            // Registers the same key as the constructor does, so Dispose can remove it.
            tool.ChangedCallbacks.Add(nameof(PortalTransactionToolListVM), ToolRequestedRefresh);
        }
    }
}
