using System;
using System.Timers;
using Common;
using Database;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.LockerHub
{
    public static class TipProcessTransitionsExtensions
    {
        /// <summary>
        /// Continue and Logout end a tip process and count as complete; Started does not. Any
        /// other value throws, so a new transition must be added here before it is passed in.
        /// (An older form of this switch named star-wheel steps - Star1Made90DegTurn and
        /// Star2MadeOneRev complete, Star1In90DegTransition not - which TipProcessTransitions
        /// does not have; the enum's own members are used here.)
        /// </summary>
        public static bool IsComplete(this TipProcessTransitions transitionType)
        {
            switch (transitionType)
            {
                case TipProcessTransitions.Continue:
                case TipProcessTransitions.Logout:
                    return true;
                case TipProcessTransitions.Started:
                    return false;
                default:
                    throw new NotImplementedException(transitionType.ToString());
            }
        }
    }
}
