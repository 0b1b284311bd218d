using System;
using System.Threading.Tasks;

namespace Common
{
    /// <summary>
    /// Runs work so that an exception it throws is logged instead of being lost or ending the
    /// program.
    /// </summary>
    public static class BaseExceptionHelper
    {
        /// <summary>
        /// Starts <paramref name="action"/> on a pool thread and logs what it throws.
        /// </summary>
        public static Task BackgroundTaskWithExceptionLoggingAsync(Action action)
        {
            return Task.Run(() => ExceptionCatchAndLog(action));
        }

        /// <summary>
        /// Runs <paramref name="action"/> on the calling thread and logs what it throws.
        /// </summary>
        public static void ExceptionCatchAndLog(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
        }
    }
}
