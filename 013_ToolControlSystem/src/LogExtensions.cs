/*
 * Sets up the shared log for a process and starts it with a header. The header is a banner with
 * the program name, version and local time, followed by the culture settings and the OS version.
 * It is flushed at the end of InitializeLog.
 */
using Common;
using System;

namespace ToolControlSystem
{
    public static class LogExtensions
    {
        public static void InitializeLog(
            string logDirectory,
            string fileBaseOverride = null)
        {
            // The base-name override is passed only when given; otherwise Log.SelfHost is called
            // with the directory alone.
            if (fileBaseOverride != null)
            {
                Log.SelfHost(logDirectory, fileBaseOverride);
            }
            else
            {
                Log.SelfHost(logDirectory);
            }

            // The star line appears before and after the identity string because both use the {0}
            // placeholder.
            Log.Write("{0}\n{1}\n{0}\n", "*****************************************************************************", CommonIdInfoString);
            Log.Write(CultureInfoString);
            Log.Write(OsVersionInfo);
            Log.Flush();
        }

        public static String CommonIdInfoString
        {
            get
            {
                String executable;
                System.Reflection.Assembly a = System.Reflection.Assembly.GetEntryAssembly();
                // GetEntryAssembly can return null, for example in a process started from
                // unmanaged code, and a placeholder name is used then.
                if (a == null)
                {
                    executable = "no program entry";
                }
                else
                {
                    executable = System.IO.Path.GetFileName(a.Location);
                }

                return String.Format(
                    "{0}, Version {1}, Local Time = {2}",
                    executable, Updates.Version.VersionString, DateTime.Now);
            }
        }

        public static String CultureInfoString
        {
            get
            {
                System.Globalization.CultureInfo cultureInfo = System.Globalization.CultureInfo.CurrentCulture;
                if (cultureInfo != null)
                {
                    return String.Format(
                        "Culture settings\nName = {0}, ShortDatePattern = {1}, DateSeparator = {2}, ShortTimePattern = {3}, TimeSeparator = {4}, KeyboardLayoutId = {5}",
                        cultureInfo.EnglishName, cultureInfo.DateTimeFormat.ShortDatePattern, cultureInfo.DateTimeFormat.DateSeparator, cultureInfo.DateTimeFormat.ShortTimePattern, cultureInfo.DateTimeFormat.TimeSeparator, cultureInfo.KeyboardLayoutId);
                }
                else
                {
                    return "Current culture null";
                }
            }
        }

        public static String OsVersionInfo
        {
            get
            {
                // Any exception while reading the OS version becomes its message, so log setup
                // continues.
                try
                {
                    return Environment.OSVersion.ToString();
                }
                catch (Exception ex)
                {
                    return ex.Message;
                }
            }
        }
    }
}
