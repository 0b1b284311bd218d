/*
 * Converts between a single StatusTypeBehaviors value and three yes/no flags.
 */
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Enums
{
    public static class StatusTypeBehaviorsHelper
    {
        public static bool GetGenerateAlert(this StatusTypeBehaviors behavior)
        {
            return behavior == StatusTypeBehaviors.Alert;
        }

        public static bool GetGenerateWarning(this StatusTypeBehaviors behavior)
        {
            // Alert implies a warning too, so Alert answers true both here and in
            // GetGenerateAlert.
            return behavior == StatusTypeBehaviors.Alert || behavior == StatusTypeBehaviors.Warning;
        }

        public static bool GetHideToolStatus(this StatusTypeBehaviors behavior)
        {
            return behavior == StatusTypeBehaviors.ManagedOutOfBox;
        }

        /// <summary>
        /// Only one flag survives, checked in the order alert, warning, out-of-box. For example,
        /// all three true gives Alert, and all false gives InfoOnly.
        /// </summary>
        public static StatusTypeBehaviors GetBehavior(bool generateWarning, bool generateAlert, bool managedOutOfBox)
        {
            if (generateAlert)
            {
                return StatusTypeBehaviors.Alert;
            }

            if (generateWarning)
            {
                return StatusTypeBehaviors.Warning;
            }

            if (managedOutOfBox)
            {
                return StatusTypeBehaviors.ManagedOutOfBox;
            }

            return StatusTypeBehaviors.InfoOnly;
        }
    }
}
