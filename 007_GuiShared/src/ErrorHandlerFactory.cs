using GuiShared.ViewModels;
using System;
using System.Threading.Tasks;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace GuiShared
{
    /// <summary>
    /// Object that is used to prevent Exceptions from reaching a Task but showing them on an MVVM Overlay Instead.
    /// This is intended to be used like the following:
    /// IErrorHandlerFactory errorHandlerFactory = ...;
    /// string someValueToPassIn = GetSomeStringHere();
    /// Task.Run(errorHandlerFactory.Get(() => DoSomethingThatCanThrow(someValueToPassIn), ConditionLocations.LocationSpecificToWhereThisTaskIsInTheCode));
    /// </summary>
    public class ErrorHandlerFactory : IErrorHandlerFactory
    {
        /// <summary>
        /// The Display manager to which the launched MVVM Overlay should be launched.
        /// </summary>
        private readonly IDisplayManagerBase mInfo;

        /// <summary>
        /// The kind of handler that should be used during the actual catch.
        /// </summary>
        private readonly HandlerType mHandlerType;
        /// <summary>
        /// When true, DisplayOverlay_UI requests are redirected to DisplayOverlay_Background in
        /// Get.
        /// </summary>
        private readonly bool mTestmode;
        /// <summary>
        /// May be null; Get then falls back to the background handler for DisplayOverlay_UI.
        /// </summary>
        private readonly Action<Action> mUiThreadHandlerSync;
        /// <summary>
        /// Stored but not used by any method in this class.
        /// </summary>
        private readonly Action<Action> mUiThreadHandlerAsync;

        /// <summary>
        /// Creates an ErrorHandlerFactory that will display exceptions from a background TasK on the given Display Manager by default.
        /// </summary>
        /// <param name="info"> The displayManager to which this error handler factory will display overlays by default. </param>
        /// <param name="uiThreadHandlerSync"> 
        /// Optional. If not provided, errors that should be displayed via HandlerType.DisplayOverlay_UI will simply launch the overlay dialog offthread like "DisplayOverlay". 
        /// Callback that receives an action that should be invoked on the UI thread and waited for. Blocks execution of error handling while the action runs. Exceptions pass through this boundary.
        /// </param>
        /// <param name="uiThreadHandlerAsync"> 
        /// Optional. If not provided, errors that should be displayed via HandlerType.DisplayOverlay_UI will simply launch the overlay dialog offthread like "DisplayOverlay". 
        /// Callback that receives an action that should be invoked on the UI thread and returns immediately. Error handling may proceed before this action is done executing. Exceptions do not pass through this boundary.
        /// </param>
        public ErrorHandlerFactory(IDisplayManagerBase info, Action<Action> uiThreadHandlerSync, Action<Action> uiThreadHandlerAsync, HandlerType handlerType = HandlerType.DisplayOverlay, bool testMode = false)
        {
            mInfo = info;
            mUiThreadHandlerSync = uiThreadHandlerSync;
            mUiThreadHandlerAsync = uiThreadHandlerAsync;
            mHandlerType = handlerType;
            mTestmode = testMode;
        }

        /// <summary>
        /// Creatse an ErrorHandlerFactory handling Action for the given lambda that also takes in and uses ConditionLocation information for the resulting ConditionInfo objects.
        /// </summary>
        /// <param name="theAction">The action that shold be converted into a callback that catches exceptions</param>
        /// <param name="location">The ConditionLocation to use for the resulting ConditionInfo objects</param>
        public Action Get(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            // A per-call override wins over the handler type chosen at construction.
            var handlerType = handlerTypeOverride ?? mHandlerType;

            // In case we're running unit tests or integration tests, we default all calls that aren't "DisplayOverlay" to the safe handling of displaying an overlay
            // on a background thread, as that's always safe and won't impact any test assertions that are out on the main thread, and can at least identify how a
            // given task runs into exceptions when displayed for verification after the fact of the test run. This is unlike HandlerType.DisplayOverlay, which is commonly
            // used in places, but does not get hit in any tests intentionally where the expected exception would get bubbled up to the UI layer, and instead is being
            // thrown in a background task that happens between test steps, and will flake the tests via an unexpected exception that we won't know about without UI
            // display.
            if (mTestmode && handlerType == HandlerType.DisplayOverlay_UI)
                handlerType = HandlerType.DisplayOverlay_Background;

            // Each branch returns a new delegate; nothing runs until the caller invokes it, and an
            // unknown handler type throws immediately rather than on invoke.
            switch (handlerType)
            {
                // Runs the action and any overlay launch on whichever thread invokes the returned
                // delegate.
                case HandlerType.DisplayOverlay:
                    return () => ExceptionHelper.ExceptionDisplayHandler(location, mInfo, theAction);
                // Invoking this returns at once; the action runs on a separate pool task, so the
                // caller cannot observe its completion or its errors.
                case HandlerType.DisplayOverlay_Background:
                    return () => BackgroundTaskWithDisplayHandler(location, mInfo, theAction);
                case HandlerType.DisplayOverlay_UI:
                    // Without a synchronous UI dispatcher the UI request degrades to the
                    // fire-and-forget background path.
                    if (mUiThreadHandlerSync == null)
                        return () => BackgroundTaskWithDisplayHandler(location, mInfo, theAction);
                    // The whole handler, including the action itself, runs inside the UI
                    // dispatcher and blocks the invoker until it finishes.
                    return () => mUiThreadHandlerSync(() => ExceptionHelper.ExceptionDisplayHandler(location, mInfo, theAction));
                default:
                    throw new NotImplementedException();
            }
        }

        /// <summary>
        /// Wraps and runs in one call; with DisplayOverlay_Background this still only queues the
        /// work and returns.
        /// </summary>
        public void Invoke(Action theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null) => Get(theAction, location, handlerTypeOverride).Invoke();

        /// <summary>
        /// Creates an ErrorHandlerFactory handling Action for the given lambda that also takes in and uses ConditionLocation information for the resulting ConditionInfo objects.
        /// </summary>
        /// <typeparam name="T">The type of the argument that will be eventually passed into the Action taht this handler will be called from.</typeparam>
        /// <param name="theAction">The action that shold be converted into a callback that catches exceptions</param>
        /// <param name="location">The ConditionLocation to use for the resulting ConditionInfo objects</param>
        public Action<T> Get<T>(Action<T> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            // The handler type is resolved on every call of the returned delegate, since Get is
            // called inside it, not once up front.
            return obj => 
            {
                Get(() => theAction(obj), location, handlerTypeOverride).Invoke();
            };
        }

        /// <summary>
        /// Creates an ErrorHandlerFactory handling Action for the given lambda that also takes in and uses ConditionLocation information for the resulting ConditionInfo objects.
        /// </summary>
        /// <typeparam name="T1">The first type of the two arguments that will be eventually passed into the Action taht this handler will be called from.</typeparam>
        /// <typeparam name="T2">The second type of the two arguments that will be eventually passed into the Action taht this handler will be called from.</typeparam>
        /// <param name="theAction">The action that shold be converted into a callback that catches exceptions</param>
        /// <param name="location">The ConditionLocation to use for the resulting ConditionInfo objects</param>
        public Action<T1, T2> Get<T1, T2>(Action<T1, T2> theAction, ConditionLocations location, HandlerType? handlerTypeOverride = null)
        {
            // Arguments are captured per call, so each invocation wraps its own pair of values.
            return (obj1, obj2) =>
            {
                Get(() => theAction(obj1, obj2), location, handlerTypeOverride).Invoke();
            };
        }

        /// <summary>
        /// This method effectively takes any Action, and wraps it in an OverlayErrorMessageVM launch, effectively creating a launch-and-forget Task
        /// that the caller can start whenever. This is intended to be used via a Task.Run(ErrorHandlerFactory.Get(TheActionSomethingTheCallerWantsToRun, SomeLocation)),
        /// as this causes tasks to be startable and fail without crashing the application, but instead given a way to pass along an error on the main thread.
        /// </summary>
        /// <param name="location">What subroutine this method just ran. Intended to be used such that each different task that runs will create an OverlayErrorMessageVM with differing information to identify what was running regardless of the overlay being automatically launched or not.</param>
        /// <param name="action">The actual Action method to wrap in an error handler and launch and forget as a Task</param>
        public static void BackgroundTaskWithDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action exceptionCallback = null)
        {
            // The task is not returned or awaited; ExceptionDisplayHandler catches every
            // exception, so none reaches the task itself.
            Task.Run(() => ExceptionHelper.ExceptionDisplayHandler(location, info, action, exceptionCallback));
        }

        /// <summary>
        /// This method effectively takes any Action, and wraps it in an OverlayErrorMessageVM launch, effectively creating a launch-and-forget Task
        /// that the caller can start whenever. This is intended to be used via a Task.Run(ErrorHandlerFactory.Get(TheActionSomethingTheCallerWantsToRun, SomeLocation)),
        /// as this causes tasks to be startable and fail without crashing the application, but instead given a way to pass along an error on the main thread.
        /// </summary>
        /// <param name="location">What subroutine this method just ran. Intended to be used such that each different task that runs will create an OverlayErrorMessageVM with differing information to identify what was running regardless of the overlay being automatically launched or not.</param>
        /// <param name="errorCallback">If a non null Action is given, then this will receive the ConditionInfo wrapping any exceptions thrown as an argument.</param>
        /// <param name="action">The actual Action method to wrap in an error handler and launch and forget as a Task</param>
        public static void BackgroundTaskWithErrorCallback(ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            // Errors go only to errorCallback; with a null callback they are logged and otherwise
            // dropped.
            Task.Run(() => ExceptionHelper.ExceptionHandlerErrorCallback(location, errorCallback, action));
        }
    }
}
