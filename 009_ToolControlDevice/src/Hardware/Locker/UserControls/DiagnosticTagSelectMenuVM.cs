/*
 * Shows the candidate RFID diagnostic tags as menu buttons. Choosing a tag saves it through
 * SelectTag and then finishes the menu, which fires the caller's callback. SelectTag is static and
 * does nothing when the new tag equals the current one. Otherwise it writes the parameter to the
 * database, updates the in-memory device parameters and records an event-log entry with the old
 * and new values.
 */
using Common;
using System;
using ToolControlDevice.Hardware.LockerHub.Configuration;
using ToolControlGUI;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using GuiShared;
using GuiShared.ViewModels;
using System.Collections.Generic;
using Database;
using Database.Update;
using ToolControlSystem.EventLog.DbChange;
using System.Data.Common;

namespace ToolControlDevice.Hardware.Locker.UserControls
{
    public class DiagnosticTagSelectMenuVM : AbstractDeviceMenuVM<IDeviceInfo>
    {
        private readonly Action mCallback;

        #region Constructors

        public DiagnosticTagSelectMenuVM(List<string> tagCandidates, IDeviceInfo info, Action callback)
            : base(info, GUIStrings.Select + ": " + GUIStrings.Diagnostics + " " + GUIStrings.Tag, null)
        {
            mCallback = callback;
            foreach (var tag in tagCandidates)
            {
                // Each button's lambda captures the per-iteration foreach variable, so each button
                // selects its own tag.
                mMenuOptionsCollection.Add(new MainMenuItem(tag, () => SelectTagExecute(tag), ConditionLocations.DiagnosticTagSelectMenu, info, false, false));
            }
        }

        #endregion

        protected override void OnFinished()
        {
            base.OnFinished();
            mCallback?.Invoke();
        }

        public static void SelectTag(string newTag, IDeviceInfo deviceInfo)
        {
            var oldTag = deviceInfo.DeviceParameters.RfidDiagnosticTag;
            // Re-selecting the current tag causes no database write and no event-log entry.
            if (oldTag != newTag)
            {
                Log.Write("Changing RFID Diagnostic tag from " + oldTag + " to " + newTag);
                using (DbConnection conn = DalFactory.GetDbConnection(deviceInfo.DbConnectionString))
                {
                    conn.Open();
                    DeviceParametersDb dbSaver = new DeviceParametersDb(conn);
                    // The database is written before the in-memory value and the event log. If the
                    // update throws, neither of those is changed.
                    dbSaver.UpdateSingleParameter(ParameterNamesDevice.RfidDiagnosticTag, newTag, null);
                }
                deviceInfo.DeviceParameters.RfidDiagnosticTag = newTag;
                deviceInfo.SaveEventLogToDatabase(ParameterLogBuilder.RFIDDiagnosticTagChanged(deviceInfo.EventInfo, oldTag, newTag, null));
            }
        }

        #region Event Handlers

        private void SelectTagExecute(string tag)
        {
            Log.Write("User input: " + tag);
            SelectTag(tag, mDeviceInfo);
            // OnFinished also invokes mCallback, so the caller is notified only after the tag has
            // been saved.
            OnFinished();
        }

        #endregion
    }
}
