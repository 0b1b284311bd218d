using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace Common
{
    /// <summary>
    /// Application log. SelfHost opens one file per day in the given folder
    /// ("{base}_{yyyy-MM-dd}.log"); lines are buffered and written out by Flush, by the flush timer,
    /// at every error and at process exit. Before SelfHost, lines go to the debug output only.
    /// </summary>
    public static class Log
    {
        public enum Type
        {
            Information,
            Warning,
            Error,
            Debug
        }

        private const string DATE_FORMAT = "yyyy-MM-dd";
        private const string FILE_EXTENSION = ".log";
        private const int FLUSH_INTERVAL_MSECS = 5000;

        private static readonly object mLock = new object();
        private static string mDirectory;
        private static string mFileBase;
        private static DateTime mCurrentDate;
        private static StreamWriter mWriter;
        private static FileInfo mCurrentFile;
        private static Timer mFlushTimer;

        /// <summary>
        /// Raised (outside the log lock) after the log moved on to a new day's file.
        /// </summary>
        public static event Action LogRolloverEvent;

        #region Hosting

        /// <summary>
        /// Starts logging to files in <paramref name="logDirectory"/>. The file name starts with
        /// <paramref name="fileBase"/>, or with the name of the program when none is given.
        /// </summary>
        public static void SelfHost(string logDirectory, string fileBase = null)
        {
            lock (mLock)
            {
                CloseWriter();
                Directory.CreateDirectory(logDirectory);
                mDirectory = logDirectory;
                mFileBase = fileBase ?? DefaultFileBase();
                OpenWriter(DateTime.Now.Date);

                if (mFlushTimer == null)
                {
                    mFlushTimer = new Timer(x => Flush(), null, FLUSH_INTERVAL_MSECS, FLUSH_INTERVAL_MSECS);
                    AppDomain.CurrentDomain.ProcessExit += (s, e) => Flush();
                }
            }
        }

        private static string DefaultFileBase()
        {
            var entry = System.Reflection.Assembly.GetEntryAssembly();
            return entry != null ? entry.GetName().Name : AppDomain.CurrentDomain.FriendlyName;
        }

        private static void OpenWriter(DateTime date)
        {
            mCurrentDate = date;
            mCurrentFile = new FileInfo(Path.Combine(mDirectory, mFileBase + "_" + date.ToString(DATE_FORMAT, CultureInfo.InvariantCulture) + FILE_EXTENSION));
            var stream = new FileStream(mCurrentFile.FullName, FileMode.Append, FileAccess.Write, FileShare.ReadWrite | FileShare.Delete);
            mWriter = new StreamWriter(stream);
        }

        private static void CloseWriter()
        {
            if (mWriter != null)
            {
                mWriter.Flush();
                mWriter.Dispose();
                mWriter = null;
            }
        }

        #endregion

        #region Write

        public static void Write(string text)
        {
            WriteLine(Type.Information, text);
        }

        public static void Write(string format, params object[] args)
        {
            WriteLine(Type.Information, Format(format, args));
        }

        public static void Write(Exception ex)
        {
            WriteLine(Type.Error, ex?.ToString());
        }

        /// <summary>
        /// Writes the text of <paramref name="item"/> (a result, a condition, a builder...).
        /// </summary>
        public static void Write(object item)
        {
            WriteLine(Type.Information, item?.ToString());
        }

        public static void Write(Type type, string text)
        {
            WriteLine(type, text);
        }

        public static void Write(Type type, string format, params object[] args)
        {
            WriteLine(type, Format(format, args));
        }

        private static string Format(string format, object[] args)
        {
            if (args == null || args.Length == 0)
            {
                return format;
            }

            try
            {
                return string.Format(format, args);
            }
            catch (FormatException)
            {
                // A bad format string still gets its text and arguments into the log.
                return format + " " + string.Join(" ", args);
            }
        }

        private static void WriteLine(Type type, string text)
        {
            string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2,-11} {3}",
                DateTime.Now, Thread.CurrentThread.ManagedThreadId, type, text);

            bool rolledOver = false;
            lock (mLock)
            {
                if (mWriter == null)
                {
                    System.Diagnostics.Debug.WriteLine(line);
                    return;
                }

                if (DateTime.Now.Date != mCurrentDate)
                {
                    CloseWriter();
                    OpenWriter(DateTime.Now.Date);
                    rolledOver = true;
                }

                mWriter.WriteLine(line);

                if (type == Type.Error)
                {
                    mWriter.Flush();
                }
            }

            if (rolledOver)
            {
                LogRolloverEvent?.Invoke();
            }
        }

        #endregion

        #region Files

        /// <summary>
        /// Writes every buffered line to the file.
        /// </summary>
        public static void Flush()
        {
            lock (mLock)
            {
                mWriter?.Flush();
            }
        }

        /// <summary>
        /// The file being written to, or null when the log is not hosted.
        /// </summary>
        public static FileInfo GetCurrentLog()
        {
            lock (mLock)
            {
                return mCurrentFile;
            }
        }

        /// <summary>
        /// The log files of this log whose day overlaps <paramref name="start"/> to
        /// <paramref name="end"/> (UTC times are taken in local time, as the files are named),
        /// oldest first. Buffered lines are flushed first.
        /// </summary>
        public static List<FileInfo> GetRangeOfLogs(DateTime start, DateTime end)
        {
            string directory;
            string fileBase;
            lock (mLock)
            {
                mWriter?.Flush();
                directory = mDirectory;
                fileBase = mFileBase;
            }

            DateTime localStart = start.Kind == DateTimeKind.Utc ? start.ToLocalTime() : start;
            DateTime localEnd = end.Kind == DateTimeKind.Utc ? end.ToLocalTime() : end;
            var logs = new List<(DateTime Date, FileInfo File)>();
            if (directory == null || !Directory.Exists(directory))
            {
                return new List<FileInfo>();
            }

            string prefix = fileBase + "_";
            foreach (var file in new DirectoryInfo(directory).GetFiles(prefix + "*" + FILE_EXTENSION))
            {
                string datePart = Path.GetFileNameWithoutExtension(file.Name).Substring(prefix.Length);
                if (DateTime.TryParseExact(datePart, DATE_FORMAT, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date)
                    && date <= localEnd && date.AddDays(1) > localStart)
                {
                    logs.Add((date, file));
                }
            }

            return logs.OrderBy(x => x.Date).Select(x => x.File).ToList();
        }

        #endregion
    }
}
