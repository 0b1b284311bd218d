/*
 * Reads an overlay's finish reason in two ways: as a yes/no/no-answer value, and as a cancelled or
 * not-cancelled flag. The two do not line up: Continue gives no answer yet is not cancelled.
 * Unlisted values throw NotImplementedException in both methods.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class OverlayFinishTypesExtensions
    {
        /// <summary>
        /// Accept gives true and Decline gives false. Continue and every cancel or timeout give
        /// null, so a null result alone does not show that the overlay was cancelled.
        /// </summary>
        public static bool? ToTriStateResponse(this OverlayFinishTypes choice)
        {
            switch (choice)
            {
                case OverlayFinishTypes.Accept:
                {
                    return true;
                }

                case OverlayFinishTypes.Decline:
                {
                    return false;
                }

                case OverlayFinishTypes.Continue:
                case OverlayFinishTypes.UserCancel:
                case OverlayFinishTypes.HardCancel:
                case OverlayFinishTypes.OverlayInactivityTimeout:
                {
                    return null;
                }
            }

            throw new NotImplementedException(choice.ToString());
        }

        /// <summary>
        /// The user cancel, the hard cancel and the inactivity timeout count as cancelled. Accept,
        /// Decline and Continue do not.
        /// </summary>
        public static bool IsCancelled(this OverlayFinishTypes choice)
        {
            switch (choice)
            {
                case OverlayFinishTypes.Accept:
                case OverlayFinishTypes.Decline:
                case OverlayFinishTypes.Continue:
                {
                    return false;
                }

                case OverlayFinishTypes.UserCancel:
                case OverlayFinishTypes.HardCancel:
                case OverlayFinishTypes.OverlayInactivityTimeout:
                {
                    return true;
                }
            }

            throw new NotImplementedException(choice.ToString());
        }
    }
}
