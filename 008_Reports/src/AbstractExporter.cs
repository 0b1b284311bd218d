/*
 * Holds a report's title, subtitle pairs and row data for subclasses, and runs an export in a
 * fixed order: the target path is resolved, the subclass writes the file, and the finished file
 * may then be opened.
 */
using Common;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Reports
{
    public abstract class AbstractExporter
    {
        protected readonly string mTitle;
        protected readonly List<(string field, string value)> mSubTitles;
        protected readonly List<string[]> mRowData;

        protected abstract void ExportData(string filenameClean);

        protected AbstractExporter(string title, List<(string field, string value)> subTitles, List<string[]> rowData)
        {
            mTitle = title;
            mSubTitles = subTitles;
            mRowData = rowData;
        }

        /// <summary>
        /// Relative names resolve against the process's current directory. Errors thrown by
        /// ExportData propagate to the caller, while a failure to open the finished file is only
        /// logged.
        /// </summary>
        public void Execute(string filename, bool openFile = false)
        {
            string path = Path.GetFullPath(filename);

            ExportData(path);

            if (openFile)
            {
                try
                {
                    Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
                }
                catch (Exception ex)
                {
                    Log.Write(ex);
                }
            }
        }
    }
}
