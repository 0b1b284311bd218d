using System;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Menu item for a screen that needs a permission and may need a precondition. When the
    /// precondition reports anything but Success the error is shown instead of the screen. The
    /// start action gets a callback for the launched screen to call when it closes.
    /// </summary>
    public class MenuItemWrappedAccess : MainMenuItem
    {
        public MenuItemWrappedAccess(string name, IDeviceInfoBase info, Permissions requiredPermission, ConditionLocations location,
            Action<Action<object>> startAction, Func<ConditionInfo> preConditionCheck = null, bool requiresElevation = false)
            : base(name, requiredPermission, info, () => Start(name, info, startAction, preConditionCheck), location, false, requiresElevation)
        {
        }

        private static void Start(string name, IDeviceInfoBase info, Action<Action<object>> startAction, Func<ConditionInfo> preConditionCheck)
        {
            var precondition = preConditionCheck?.Invoke();
            if (precondition != null && precondition.Condition != ConditionCodes.Success)
            {
                Log.Write($"{name} not started: {precondition.DevInfo()}");
                new ErrorMessageOverlayVM(precondition, info).Launch();
                return;
            }

            Log.Write($"{name} started");
            startAction(result => Log.Write($"{name} closed ({result})"));
        }
    }
}
