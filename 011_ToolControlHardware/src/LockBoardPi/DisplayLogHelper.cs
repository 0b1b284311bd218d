/*
 * Keeps an in-memory, newest-first log of at most 100 timestamped lines. After every entry it
 * pushes the whole log, joined with newlines, to an optional display callback. The public
 * overloads build a prefixed message, optionally with a hex dump of a byte payload and a direction
 * marker, and all of them pass through the private Add. When the display log is disabled, entries
 * skip the list and go straight to Common.Log.Write.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlHardware.LockBoardPi
{
    public static class DisplayLogHelper
    {
        private static readonly object mLockObject = new Object();

        private static readonly List<string> mLog = new List<string>();

        public static Action<string> UpdateDisplayCallback { get; set; }

        public static bool EnableDisplayLog { get; set; } = true;

        private static void Add(string logString, string directionString = "-")
        {
            if (EnableDisplayLog)
            {
                lock (mLockObject)
                {
                    mLog.Insert(0, $"{ DateTime.UtcNow:dd/MM/yyyy HH:mm:ss:fff} (UTC) {directionString} {logString}");

                    // Entries are inserted at index 0, so index 100 is the oldest; removing it
                    // after each insert holds the list at 100 lines.
                    if (mLog.Count > 100)
                    {
                        mLog.RemoveAt(100);
                    }

                    UpdateDisplayCallback?.Invoke(string.Join(Environment.NewLine, mLog));
                }
            }
            else
            {
                // Only the message text is written here, without the timestamp or direction
                // marker.
                Common.Log.Write(logString);
            }
        }

        public static void Add(string prefix, string logString, string directionString = "-")
        {
            Add(prefix + ": " + logString, directionString);
        }

        public static void Add(string prefix, string logString, byte[] data, bool isResponse = false)
        {
            // "<" marks a request and ">" a response; BitConverter.ToString renders bytes as
            // hyphen-separated hex, so {0x01, 0x0A} becomes "01-0A".
            var directionString = isResponse ? ">" : "<";
            var dataAsString = data != null && data.Length > 0 ? BitConverter.ToString(data) : "{EMPTY}";

            Add(prefix ?? "", logString + " (" + dataAsString + ")", directionString);
        }

        public static void Add(string prefix, Enum command, string logString, byte[] data, bool isResponse = false)
        {
            Add(prefix, $" {command}, {logString}", data, isResponse);
        }
    }
}
