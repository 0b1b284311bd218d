/*
 * Represents one menu button: a display name, a short name and the command that runs when the
 * button is selected. The three constructors differ in how that command is made. It can come from
 * an action with a chosen handler, from an action gated by the logged-in employee's permissions,
 * or from a command the caller has already built.
 */
using System;
using System.Linq.Expressions;
using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    public class MainMenuItem : IMenuButtonProvider
    {
        public string DisplayName { get; }
        public string ShortDisplayName { get; }
        public ICommand SelectCommand { get; }

        public MainMenuItem(string name, Action startAction, ConditionLocations location, IDisplayManagerBase info, bool runOnUiThread = false, bool requiresElevation = false, string shortDisplayName = null)
        {
            // Elevation only changes the label, by prefixing a shield symbol. The short name falls
            // back to this prefixed label.
            DisplayName = requiresElevation ? "🛡" + name : name;
            ShortDisplayName = shortDisplayName ?? DisplayName;

            SelectCommand = info.CommandFactory.Create(
                x =>
                {
                    startAction();
                }, location, runOnUiThread ? HandlerType.DisplayOverlay_UI : HandlerType.DisplayOverlay_Background);
        }

        public MainMenuItem(string name, Permissions requiredPermission, IDeviceInfoBase infoBase, Action startAction, ConditionLocations location, bool enableIfUserLoggedOut = false, bool requiresElevation = false, string shortDisplayName = null)
        {
            DisplayName = requiresElevation ? "🛡" + name : name;
            ShortDisplayName = shortDisplayName ?? DisplayName;

            SelectCommand = infoBase.CommandFactory.Create<IDeviceInfoBase, bool>(
                x =>
                {
                    startAction();
                }, infoBase, x => x.IsEmployeeLoggedIn, x =>
                {
                    // The lambda receives the IsEmployeeLoggedIn value. The command is enabled
                    // when the user is logged out and enableIfUserLoggedOut is set, or when the
                    // employee's permission array has the required permission's slot set. For
                    // example, with enableIfUserLoggedOut false and a logged-out user, only that
                    // slot decides.
                    return (enableIfUserLoggedOut && !x) || infoBase.CurrentEmployeePermissionsAtDevice[(int)requiredPermission];
                }, location);
        }

        public MainMenuItem(string name, ICommand executeCommand, bool requiresElevation = false, string shortDisplayName = null)
        {
            DisplayName = requiresElevation ? "🛡" + name : name;
            ShortDisplayName = shortDisplayName ?? DisplayName;

            SelectCommand = executeCommand;
        }
    }
}
