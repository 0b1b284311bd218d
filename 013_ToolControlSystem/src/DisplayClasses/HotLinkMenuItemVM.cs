/*
 * Builds view models for a hot-link menu. Each item has label text, an enabled flag, optional
 * sub-items and a HotLinkCommandData that holds either a navigation target or a mass-edit request.
 * The four public navigation constructors differ only in the navigation info they create. All of
 * them pass through the private constructor, which composes the label. Sub-menu items leave both
 * CommandData and Target null, and edit items leave Target null, so consumers must check which is
 * set.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;

namespace ToolControlSystem.DisplayClasses
{
    public class HotLinkMenuItemVM
    {
        public HotLinkMenuItemVM(string destinationObjectName, int targetId, bool isEnabled, EventLogDataTypes forensicsType)
            : this(new ForensicsHotLinkNavigationInfo(targetId, forensicsType, destinationObjectName), isEnabled)
        {
            
        }

        public HotLinkMenuItemVM(string destinationObjectName, int targetId, bool isEnabled, int deviceId)
            : this(new EmployeeSignatureHotLinkNavigationInfo(targetId, destinationObjectName, deviceId), isEnabled)
        {
            
        }

        public HotLinkMenuItemVM(string destinationObjectName, int toolId, bool isEnabled, int locationId, LocationTypes deviceLocationType, int drawer)
            : this(new ForensicsHotLinkNavigationInfo(toolId, locationId, drawer, deviceLocationType, destinationObjectName), isEnabled)
        {
            
        }

        public HotLinkMenuItemVM(string destinationObjectName, HotLinkTargetTypes type, int targetId, bool isEnabled)
            : this(new HotLinkNavigationInfo(targetId, type, destinationObjectName), isEnabled)
        {
            
        }

        private HotLinkMenuItemVM(HotLinkNavigationInfo target, bool isEnabled)
        {
            Target = target;
            CommandData = new HotLinkCommandData(Target);
            IsEnabled = isEnabled;

            // The type text comes from the TypeConverter registered for HotLinkTargetTypes,
            // applied in the current UI culture, so the label follows whatever converter that enum
            // carries.
            var tc = TypeDescriptor.GetConverter(typeof(HotLinkTargetTypes));
            string typeString = tc.ConvertToString(null, CultureInfo.CurrentUICulture, Target.Type);
            string namePrefix = string.IsNullOrEmpty(Target.DisplayName) ? string.Empty : $"({Target.DisplayName}) ";
            // Example: if the type converts to "Tool", the name is "Wrench" and the item is
            // disabled, the text is "Tool (Wrench) " plus a space and the lock character. If the
            // item is enabled and has no name, the text is "Tool " with a trailing space.
            DisplayText = $"{typeString} {namePrefix}{(isEnabled ? string.Empty : " \U0001F512")}";//lock emoji.
        }

        // For menu sub Headers and special commands
        public HotLinkMenuItemVM(string displayText, List<HotLinkMenuItemVM> subMenu)
        {
            DisplayText = displayText;
            IsEnabled = true;
            // Only this constructor sets SubMenuItems; every other item leaves it null.
            SubMenuItems = subMenu;
            CommandData = null;
        }

        // For Dropdown Menu mass edit operations
        public HotLinkMenuItemVM(string displayText, HotLinkMenuGroupTypes operationType, int operationSubType, List<BaseObjectTarget> editTargets, bool isEnabled = true)
        {
            DisplayText = displayText;
            IsEnabled = isEnabled;
            // Edit items have no Target; the operation and its targets travel only inside
            // CommandData.
            CommandData = new HotLinkCommandData(new HotLinkEditInfo(operationType, operationSubType, editTargets));
        }
        
        public string DisplayText { get; }

        public HotLinkNavigationInfo Target { get; }

        public HotLinkCommandData CommandData { get; }
        
        public bool IsEnabled { get; }

        public List<HotLinkMenuItemVM> SubMenuItems { get; }
    }
    
    // Holds either an edit operation or a navigation operation; the other one stays null.
    public class HotLinkCommandData
    {
        public HotLinkEditInfo EditOperation { get; }

        public HotLinkNavigationInfo NavigationOperation { get; }

        public HotLinkCommandData(HotLinkEditInfo editTarget)
        {
            EditOperation = editTarget;
        }

        public HotLinkCommandData(HotLinkNavigationInfo navigationTarget)
        {
            NavigationOperation = navigationTarget;
        }
    }
    public class HotLinkEditInfo : BaseMassEditRequest<BaseObjectTarget>
    {
        public HotLinkMenuGroupTypes EditType { get; }

        public int EditId { get; }

        public HotLinkEditInfo(HotLinkMenuGroupTypes editType, int editId, List<BaseObjectTarget> editTargets)
            : base(editTargets)
        {
            EditType = editType;
            EditId = editId;
        }

        /// <summary>
        /// Produces "EditType: &lt;value&gt;; EditId: &lt;value&gt;; " followed by the base
        /// request's log text. For example, EditId 3 contributes "EditId: 3; ".
        /// </summary>
        public override string LogInfo()
        {
            StringBuilder builder = new StringBuilder();
            builder.Append($"{nameof(EditType)}: {EditType}; ");
            builder.Append($"{nameof(EditId)}: {EditId}; ");
            builder.Append(base.LogInfo());

            return builder.ToString();
        }
    }
}
