/*
 * Plain data holder with four public fields: a signature string, a condition result, tool change
 * updates and updater log info.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.ToolCrib
{
    public class CommitProcessResults
    {
        public string SignatureString;
        public ConditionInfo Result;
        public List<WcfToolChangeUpdate> UpdateList;
        public Database.ChangeLogging.LogInfo UpdaterLogInfo;
    }
}
