/*
 * Wraps one detected tool as a selectable entry for a confirm-clear choice, building its
 * multi-line display text once in the constructor. A null tool produces fixed text saying that it
 * does not belong in the device. Selection state is fixed at construction.
 */
using System.Data.Common;
using System.Text;
using Database.Update;
using ToolControlGUI;
using ToolControlGUI.Tools;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolDetectDataNeedsConfirmClear : IPickToolForPocketInfo
    {
        #region Public 

        public ToolDetectData DetectData { get; }

        public ToolDetectDataNeedsConfirmClear(ToolDetectData tdd, bool initiallySelected, string udfTitle01, string udfTitle02, DbConnection dbConnection)
        {
            DetectData = tdd;
            IsSelected = initiallySelected;

            var diag = new StringBuilder();

            // Each detail line is added only when its value is present, so the number of lines
            // varies from tool to tool.
            if (tdd != null)
            {
                if (!string.IsNullOrWhiteSpace(tdd.ToolData.ToolInfo.CustomerID))
                {
                    diag.AppendLine($"{GUIStrings.CustomerIdAbbreviation}: {tdd.ToolData.ToolInfo.CustomerID}");
                }
                if (!string.IsNullOrWhiteSpace(tdd.ToolData.ToolInfo.SerialNumber))
                {
                    diag.AppendLine($"{GUIStrings.SerialNumberAbbreviation}: {tdd.ToolData.ToolInfo.SerialNumber}");
                }
                if (!string.IsNullOrWhiteSpace(tdd.ToolData.ToolInfo.User01))
                {
                    // The caller supplies the labels for the two user-defined fields.
                    diag.AppendLine($"{udfTitle01}: {tdd.ToolData.ToolInfo.User01}");
                }
                if (!string.IsNullOrWhiteSpace(tdd.ToolData.ToolInfo.User02))
                {
                    diag.AppendLine($"{udfTitle02}: {tdd.ToolData.ToolInfo.User02}");
                }
                // A needs-confirm status adds the status name and the returning employee, and may
                // add the issuing employee.
                ToolStatusDisplay needsConfirm = tdd.ToolData.GetToolStatusDisplay(ToolStatuses.NeedsConfirm);
                if (needsConfirm != null)
                {
                    diag.AppendLine(needsConfirm.StatusType.DisplayName);
                    diag.AppendLine($"{GUIStrings.Returned}: {needsConfirm.Employee.DisplayName}");
                    if (needsConfirm.ToolStatus.Info != null)
                    {
                        // The issuer is looked up through the dbConnection exactly as the caller
                        // passed it. No line is added when the id matches no employee.
                        var xactIssueUserDb = new EmployeeDb(dbConnection, false);
                        WcfEmployee issueEmployee = xactIssueUserDb.GetById(needsConfirm.ToolStatus.Info.Value);
                        if (issueEmployee != null)
                        {
                            diag.AppendLine($"{GUIStrings.Issued}: {issueEmployee.DisplayName}");
                        }
                    }
                }
                // The issued description comes last, after the status lines.
                if (tdd.Issued)
                {
                    diag.AppendLine(tdd.ToolData.IssuedToolDescriptionString);
                }
            }
            else
            {
                diag.AppendLine(GUIStrings.DoesNotBelongInDevice);
                diag.AppendLine(GUIStrings.RestorePreviousIssuedData);
            }

            // The text is computed only once, so later changes to the tool data are not reflected.
            DisplayName = diag.ToString();
        }

        public string DisplayName { get; }

        public int Id => DetectData.Id;
        public bool IsSelected { get; }
        public string IssuedString => string.Empty;
        /// <summary>
        /// The unique data is the same text as the display name.
        /// </summary>
        public string UniqueData => DisplayName;

        public ToolDisplay ToolData => DetectData?.ToolData;

        #endregion
    }
}
