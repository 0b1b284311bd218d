/*
 * Folds an item's state flags into one combined ConditionViewTypes value for display by OR-ing
 * flag members together. Waiting and transit flags are always carried through. The remaining
 * inputs map either to the normal indicator set or to the two managed-out indicators, depending on
 * isManagedOutOfBox.
 */
using ToolControlSystem.Enums;

namespace ToolControlSystem
{
    public static class ConditionViewHelper
    {
        public static ConditionViewTypes UpdateConditionView(
            bool isStatusAlerted = false,
            bool isManagedOutOfBox = false,
            bool isIssuedReturnable = false,
            bool isIssuedNonReturnable = false,
            bool isMaintenanceAlerted = false,
            bool isMaintenanceWarned = false,
            bool isWaitingForCourier = false,
            bool isWaitingForEmployee = false,
            bool isInTransit = false)
        {
            // The value starts at NoCondition, so calling with all arguments left at their false
            // defaults returns NoCondition.
            ConditionViewTypes modelViewType = ConditionViewTypes.NoCondition;

            // Courier, employee and transit waiting states are added whatever the managed-out
            // state is.
            if (isWaitingForCourier)
            {
                modelViewType |= ConditionViewTypes.WaitingForCourier;
            }
            if (isWaitingForEmployee)
            {
                modelViewType |= ConditionViewTypes.WaitingForEmployee;
            }
            if (isInTransit)
            {
                modelViewType |= ConditionViewTypes.InTransit;
            }

            if (!isManagedOutOfBox)
            {
                // Issued indicators are suppressed while the item waits or is in transit. Example:
                // isIssuedNonReturnable with isWaitingForCourier gives WaitingForCourier without
                // IndicatorIssuedConsumable.
                if (isIssuedNonReturnable && !(isWaitingForCourier || isWaitingForEmployee || isInTransit))
                {
                    modelViewType |= ConditionViewTypes.IndicatorIssuedConsumable;
                }
                // Maintenance and alert indicators are not suppressed by the waiting or transit
                // states.
                if (isMaintenanceWarned)
                {
                    modelViewType |= ConditionViewTypes.IndicatorMaintenanceWarned;
                }
                if (isIssuedReturnable && !(isWaitingForCourier || isWaitingForEmployee || isInTransit))
                {
                    modelViewType |= ConditionViewTypes.IndicatorIssued;
                }
                if (isMaintenanceAlerted)
                {
                    modelViewType |= ConditionViewTypes.IndicatorMaintenanceAlert;
                }
                if (isStatusAlerted)
                {
                    modelViewType |= ConditionViewTypes.IndicatorAlert;
                }
            }
            else if (isManagedOutOfBox)
            {
                // For managed-out items, issued and status alerts collapse into IndicatorMgdOut,
                // and both maintenance states collapse into IndicatorMgdOut_Maint. The separate
                // issued, maintenance and alert indicators are never set in this branch.
                if (isIssuedReturnable || isIssuedNonReturnable || isStatusAlerted)
                {
                    modelViewType |= ConditionViewTypes.IndicatorMgdOut;
                }
                if (isMaintenanceAlerted || isMaintenanceWarned)
                {
                    modelViewType |= ConditionViewTypes.IndicatorMgdOut_Maint;
                }
            }
            return modelViewType;
        }
    }
}
