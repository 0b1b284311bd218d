using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Common;
using GuiShared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI
{
    /// <summary>
    /// The GUI's thread helpers: those of BaseThreadHelper, plus the ones that show errors through
    /// the overlays or work on collection views and commands.
    /// </summary>
    public static class ThreadHelper
    {
        #region BaseThreadHelper

        public static bool IsOnUIThread() => BaseThreadHelper.IsOnUIThread();

        public static void LaunchOnUIThreadNoExceptionHandlingAsync(Action action) => BaseThreadHelper.LaunchOnUIThreadNoExceptionHandlingAsync(action);

        public static void LaunchOnUIThreadWithExceptionLoggingAsync(Action action) => BaseThreadHelper.LaunchOnUIThreadWithExceptionLoggingAsync(action);

        public static void LaunchOnUIThreadWithExceptionsOnCallingThread(Action action, TimeSpan? timeout = null) => BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action, timeout);

        public static T LaunchOnUIThreadWithExceptionsOnCallingThread<T>(Func<T> action) => BaseThreadHelper.LaunchOnUIThreadWithExceptionsOnCallingThread(action);

        public static void RefreshOnUIThread(ICollectionView view, bool isAsync = true, Action callback = null) => BaseThreadHelper.RefreshOnUIThread(view, isAsync, callback);

        public static void BackgroundTaskWithExceptionLoggingAsync(Action action) => BaseThreadHelper.BackgroundTaskWithExceptionLoggingAsync(action);

        public static void ExceptionDisplayHandlerMessageBox(ConditionLocations location, Action action) => BaseThreadHelper.ExceptionDisplayHandlerMessageBox(location, action);

        #endregion

        #region With error display

        /// <summary>
        /// Runs the action as a background task; an exception is shown in an error overlay, then
        /// exceptionCallback runs.
        /// </summary>
        public static void BackgroundTaskWithDisplayHandler(ConditionLocations location, IDisplayManagerBase info, Action action, Action exceptionCallback = null)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => ExceptionHelper.ExceptionDisplayHandler(location, info, action, exceptionCallback));
        }

        /// <summary>
        /// Runs the action as a background task; an exception reaches errorCallback as a condition, no UI is shown.
        /// </summary>
        public static void BackgroundTaskWithErrorCallback(ConditionLocations location, Action<ConditionInfo> errorCallback, Action action)
        {
            BaseExceptionHelper.BackgroundTaskWithExceptionLoggingAsync(() => ExceptionHelper.ExceptionHandlerErrorCallback(location, errorCallback, action));
        }

        /// <summary>
        /// Queues the action on the UI thread without waiting; an exception is shown in an error overlay.
        /// </summary>
        public static void LaunchOnUIThreadWithDisplayHandlerAsync(ConditionLocations location, IDisplayManagerBase info, Action action)
        {
            LaunchOnUIThreadNoExceptionHandlingAsync(() => ExceptionHelper.ExceptionDisplayHandler(location, info, action));
        }

        #endregion

        #region Collection views and commands

        public static void MoveCurrentToOnUIThread(ICollectionView view, object item)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentTo(item));
        }

        public static void MoveCurrentToFirstOnUIThread(ICollectionView view)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToFirst());
        }

        public static void MoveCurrentToLastOnUIThread(ICollectionView view)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToLast());
        }

        public static void MoveCurrentToNextOnUIThread(ICollectionView view)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToNext());
        }

        public static void MoveCurrentToPreviousOnUIThread(ICollectionView view)
        {
            LaunchOnUIThreadWithExceptionsOnCallingThread(() => view.MoveCurrentToPrevious());
        }

        /// <summary>
        /// Makes WPF ask every command again whether it can execute.
        /// </summary>
        public static void RefreshCommandCanExecute()
        {
            LaunchOnUIThreadWithExceptionLoggingAsync(CommandManager.InvalidateRequerySuggested);
        }

        #endregion

        #region Application

        /// <summary>
        /// Sets the culture of the GUI thread and of threads started later to the given language.
        /// </summary>
        public static void SetGuiCulture(Languages language)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(language.ToCultureString());
            CultureInfo.DefaultThreadCurrentCulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            LaunchOnUIThreadWithExceptionsOnCallingThread(() =>
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = culture;
            });
        }

        public static void ShutdownApplication(bool isAsync = true)
        {
            BaseThreadHelper.LaunchOnUIThread(isAsync, () => Application.Current?.Shutdown());
        }

        #endregion
    }
}
