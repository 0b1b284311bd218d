/*
 * Extension predicates on IssueBehavior that decide where and how each kind of item may be issued,
 * stored or nested. Every method is a switch that sorts the known members into a true group and a
 * false group. Any value outside those groups (a newly added member or a cast integer) throws
 * NotImplementedException, so a new member must be placed in every method here. The methods are
 * independent, and none keeps state.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class IssueBehaviorHelper
    {
        /// <summary>
        /// Device counts as durable alongside Durable and Kit. Both consumable kinds are false.
        /// </summary>
        public static bool IsDurable(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                case IssueBehavior.Device:
                    {
                        return true;
                    }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                    {
                        return false;
                    }

                // Here the throw is inside the switch's default branch. The other methods throw
                // after the switch, which has the same effect.
                default:
                    {
                        throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Every behavior except Device may be picked by a user. Device is then only set by code
        /// elsewhere.
        /// </summary>
        public static bool IsUserSelectable(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                {
                    return true;
                }

                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Only Durable and Kit may be swapped for a tool instance. The storage checks below for
        /// optical toolbox pockets, locker hub compartments, the portal and the RFID cabinet use
        /// the same two-member rule.
        /// </summary>
        public static bool ValidToSwapForToolInstance(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                {
                    return true;
                }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        public static bool ValidInOpticalToolboxPocket(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                {
                    return true;
                }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        public static bool ValidInLockerHubCompartment(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                {
                    return true;
                }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// The rotary tambour is the only storage check here that also accepts plain Consumable.
        /// ReturnableConsumable is still rejected, so the two consumable kinds get different
        /// answers here.
        /// </summary>
        public static bool ValidInRotaryTambourBin(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                case IssueBehavior.Consumable:
                {
                    return true;
                }

                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        public static bool ValidToIssueOrReturnFromPortal(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                {
                    return true;
                }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        public static bool ValidToIssueOrReturnFromRfidCabinet(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                {
                    return true;
                }

                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }

        /// <summary>
        /// Uses the same true set as IsUserSelectable: everything but Device may be a child of
        /// another tool.
        /// </summary>
        public static bool ValidToolChild(this IssueBehavior behavior)
        {
            switch (behavior)
            {
                case IssueBehavior.Durable:
                case IssueBehavior.Kit:
                case IssueBehavior.Consumable:
                case IssueBehavior.ReturnableConsumable:
                {
                    return true;
                }

                case IssueBehavior.Device:
                {
                    return false;
                }
            }

            throw new NotImplementedException();
        }
    }
}
