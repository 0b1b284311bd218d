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
        /// Star1Made90DegTurn and Star2MadeOneRev count as complete, and Star1In90DegTransition
        /// does not; any other value throws, so a new transition must be added here before it is
        /// passed in.
        /// </summary>
        public static bool IsComplete(this TipProcessTransitions transitionType)
        {
            switch (transitionType)
            {
                case TipProcessTransitions.Star1Made90DegTurn:
                case TipProcessTransitions.Star2MadeOneRev:
                    return true;
                case TipProcessTransitions.Star1In90DegTransition:
                    return false;
                default:
                    throw new NotImplementedException(transitionType.ToString());
            }
        }
    }
}
