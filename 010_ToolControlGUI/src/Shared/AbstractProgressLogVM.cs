/*
 * Keeps a progress log for a device overlay, newest entry first, with a progress-bar suffix on the
 * newest entry. UpdateProgress pushes entries, RefreshProgressBar changes the suffix, and both
 * write to Log and raise ProgressLog.
 */
using Common;
using GuiShared;
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
    public class AbstractProgressLogVM : AbstractStandardDeviceOverlayVM
    {
        #region "Fields"
        private readonly List<string> mProgressLog = new List<string>();
        private string mProgressBar;
        private bool mPreserveProgressBar;
        #endregion

        #region "Properties"
        /// <summary>
        /// Works on a copy, so the suffix is never stored in the first entry. For example, entries
        /// "Copying" and "Start" with the bar " (2/5)" display as "Copying (2/5)" above "Start".
        /// </summary>
        public string ProgressLog
        {
            get
            {
                List<string> displayLog = mProgressLog.ToList();
                if (displayLog.Count != 0)
                {
                    displayLog[0] = displayLog[0] + " " + mProgressBar;
                }

                return string.Join(Environment.NewLine, displayLog);
            }
        }
        #endregion

        #region "Constructor"
        public AbstractProgressLogVM(string userInstructions, IDisplayManagerInfo info) : base(userInstructions, info)
        {

        }
        #endregion

        #region "Methods"
        protected virtual void UpdateProgress(string update)
        {
            Log.Write(update);
            if (mPreserveProgressBar)
            {
                // A preserved bar is fixed into the current newest entry before a new entry is
                // pushed above it; otherwise the bar is dropped.
                mProgressLog[0] += mProgressBar;
            }

            mProgressLog.Insert(0, update);
            mProgressBar = string.Empty;
            mPreserveProgressBar = false;

            OnPropertyChanged("ProgressLog"); // ...or just to reset progress bar
        }

        protected virtual void RefreshProgressBar(int progressCount, int totalCount, bool stickyProgressBar = false)
        {
            RefreshProgressBar($" ({progressCount}/{totalCount})", stickyProgressBar);
        }

        protected void RefreshProgressBar(string progressBar, bool preserveProgressBar = false)
        {
            mProgressBar = progressBar;
            mPreserveProgressBar = preserveProgressBar;

            // Reads mProgressLog[0], so UpdateProgress must run first; on an empty log this throws
            // ArgumentOutOfRangeException.
            Log.Write(mProgressLog[0] + mProgressBar);

            OnPropertyChanged("ProgressLog");
        }
        #endregion
    }
}
