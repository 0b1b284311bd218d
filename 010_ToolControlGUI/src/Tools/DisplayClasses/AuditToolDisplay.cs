/*
 * Wraps a ToolDisplay for an audit list, forwarding most values to it and choosing the location
 * and issued text from the tool's state and the audit type. ReloadToolDisplay swaps in a new
 * wrapped tool and raises one notification with an empty property name, which
 * INotifyPropertyChanged consumers take to mean every property changed.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Common;
using Database.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.DisplayClasses
{
    public class AuditToolDisplay : NotifyPropertyChangedBase, IToolDisplay<ToolStatusDisplay>
    {
        /// <summary>
        /// Not readonly because ReloadToolDisplay replaces it; every forwarding property reads the
        /// current instance.
        /// </summary>
        private ToolDisplay mToolDisplay;
        private readonly WcfAuditType mAuditType;

        public AuditToolDisplay(ToolDisplay t, WcfAuditType auditType)
        {
            mToolDisplay = t;
            mAuditType = auditType;
        }
        
        public void ReloadToolDisplay(ToolDisplay newToolDisplay)
        {
            mToolDisplay = newToolDisplay;
            OnPropertyChanged(string.Empty);
        }

        public ReadOnlyObservableCollection<ToolStatusDisplay> ToolStatusesCollection => mToolDisplay.ToolStatusesCollection;
        public int Id => mToolDisplay.Id;
        public ToolDisplay Tool => mToolDisplay;
        public string PrimaryGridData => mToolDisplay.PrimaryGridData;

        /// <summary>
        /// The issued state is checked first, so an issued tool reads Issued even if it is in a
        /// kit. A tool that is not issued shows Present, or the in-kit abbreviation when IsInKit is
        /// true.
        /// </summary>
        public string LocationInfo
        {
            get
            {
                if (!mToolDisplay.IsIssued)
                {
                    if (!mToolDisplay.IsInKit)
                    {
                        return GUIStrings.Present;
                    }
                    else
                    {
                        return GUIStrings.InKitAbbrev;
                    }
                }

                return GUIStrings.Issued;
            }
        }

        public string ToolDescriptionString => mToolDisplay.ToolDescriptionString;

        public string IssuedToolDescriptionString
        {
            get
            {
                // For kit audits the tool's status text is shown, and for maintenance audits one
                // line per maintenance with its due date. All other audit types use the issued
                // description.
                switch (mAuditType.ToolType)
                {
                    case AuditToolTypes.KitTotalize:
                    case AuditToolTypes.KitNoCount:
                        return mToolDisplay.StatusDescriptionString;
                    case AuditToolTypes.Maintenanced:
                        // Each maintenance gives one line of the form "type: due-date label, short
                        // date". With no maintenances the result is an empty string.
                        return string.Join("\n", mToolDisplay.ToolMaintenances
                            .Select(tm => $"{tm.MaintenanceType}: {GUIStrings.DueDate} {tm.ToolMaintenance.DueDate:d}"));
                }

                return mToolDisplay.IssuedToolDescriptionString;
            }
        }
        /// <summary>
        /// Audit rows never count as personal tools, whatever the wrapped tool holds.
        /// </summary>
        public bool IsPersonalTool => false;
        public ConditionViewTypes ConditionViewCondition => mToolDisplay.ConditionViewCondition;
        public string ConditionSort => mToolDisplay.ConditionSort;
        public int? AssignedEmployeeId => mToolDisplay.AssignedEmployeeId;
    }

}
