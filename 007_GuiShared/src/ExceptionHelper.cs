using System;
using Common;
using ToolControlSystem;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;

namespace GuiShared
{
    /// <summary>
    /// General static methods for handling exceptions, can be used by WPF and WCF
    /// </summary>
    public static class ExceptionHelper
    {
        /// <summary>
        /// This is just a wrapper for the other version of ExceptionDisplayHandler.
        /// A version that takes a func is required if an optional callback such as clearing tools needs to be passed in.
        /// </summary>
        public static void ExceptionDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action exceptionCallback = null)
        {
            // Adapts the Action to a Func returning null so both overloads share a single catch
            // chain; the null return satisfies the nullable-T check.
            ExceptionDisplayHandler(location, info,
                new Func<object>(() => { action(); return null; })
                , exceptionCallback);
        }

        /// <summary>
        /// Displays an Overlay VM with an error message.
        /// </summary>
        public static T ExceptionDisplayHandler<T>(ConditionLocations location, IDisplayManagerBase info, Func<T> func, Action exceptionCallback = null)
        {
            // The default value doubles as the return value whenever func throws.
            T toReturn = default(T);

            // Rejects non-nullable value types such as int, whose default is not null and would be
            // indistinguishable from a real result; reference types and Nullable<T> pass.
            if (toReturn != null) throw new InvalidOperationException($"{nameof(ExceptionDisplayHandler)}<T> requires T to be a nullable type.");

            // Catch order matters: the validation exception is listed before ToolControlException,
            // presumably its base, and Exception must stay last.
            try
            {
                toReturn = func();
            }
            catch (ToolControlValidationException tcVE)
            {
                // Validation failures log only the message, not the full stack.
                Log.Write(tcVE.Message);
                new ErrorMessageOverlayVM(tcVE, info, exceptionCallback).Launch();
            }
            catch (ToolControlException tcE)
            {
                Log.Write(tcE);
                new ErrorMessageOverlayVM(tcE, info, exceptionCallback).Launch();
            }
            catch (OutOfMemoryException ex)
            {
                // Out-of-memory gets its own code and a message-free condition, avoiding building
                // text from the exception.
                var condition = new ConditionInfo(ConditionCodes.OutOfMemoryException, location);
                Log.Write(Log.Type.Error, $"{condition.DevInfo()}: {ex}");
                new ErrorMessageOverlayVM(condition, info, exceptionCallback).Launch();
            }
            catch (Exception exception)
            {
                // Any other exception becomes a generic condition carrying the exception message
                // for display.
                var condition = new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, location, exception.Message);
                Log.Write(Log.Type.Error, $"{condition.DevInfo()}: {exception}");
                new ErrorMessageOverlayVM(condition, info, exceptionCallback).Launch();
            }

            // Returns func's result on success, otherwise default(T), which is null.
            return toReturn;
        }

        /// <summary>
        /// Appends a fixed version tag so displayed errors identify the build.
        /// </summary>
        public static string DisplayStringForToolControlException(ToolControlException te) => te.Message + " (Ver:9.18.1.0403)";
        public static string DisplayStringForConditionInfo(ConditionInfo info) => info.DevInfo() + " (Ver:9.18.1.0403)";

        /// <summary>
        /// Alternate static method to aid in eliminating tons of try catch statements. This one will invokde an error call back with the wrapped exception condition instead of spinning any UI.
        /// </summary>
        /// <param name="location">What subroutine this method just ran. Intended to be used such that each different task that runs will create an MessageInfo object with differing information to identify what was running regardless of the overlay being automatically launched or not.</param>
        /// <param name="errorCallback">If a non null Action is given, then this will receive the ConditionInfo wrapping any exceptions thrown as an argument.</param>
        /// <param name="action">The actual Action method to wrap in an error handler and launch and forget as a Task</param>
        public static void ExceptionHandlerErrorCallback(ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            // Same catch order as ExceptionDisplayHandler, but validation exceptions fall into the
            // ToolControlException branch and no UI is shown.
            try
            {
                action();
            }
            catch (ToolControlException tcE)
            {
                Log.Write(tcE);
                // Passes the exception's own condition rather than building one from location.
                errorCallback?.Invoke(tcE.Condition);
            }
            catch (OutOfMemoryException ex)
            {
                var condition = new ConditionInfo(ConditionCodes.OutOfMemoryException, location);
                Log.Write(Log.Type.Error, $"{condition.DevInfo()}: {ex}");
                errorCallback?.Invoke(condition);
            }
            catch (Exception exception)
            {
                var condition = new ConditionInfo(ConditionCodes.GENERIC_EXCEPTION, location, exception.Message);
                Log.Write(Log.Type.Error, $"{condition.DevInfo()}: {exception}");
                errorCallback?.Invoke(condition);
            }
        }
    }
}
