/*
 * Turns a request's edit targets into employee update items and sends them to the service through
 * the generic mass edit flow. Subclasses give the confirmation label and may replace how items are
 * built. Each item must be a MassEditItem<WcfEmployeeUpdate>, because the send step casts to that
 * type. The error list filled while sending is read back when failures are reported, so reporting
 * depends on a send having run first.
 */
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using ToolControlSystem.LocalizedText;
using ToolControlSystem;
using ToolControlSystem.EventLog;
using System;
using System.Data.Common;

namespace ToolControlGUI.Employees
{
  /// <summary>
  /// Handles the basic action of sending employee mass edits.  Inheritors provide the "what" 
  /// and the "why" and various peculiar bits/pieces of this mass edit transaction, and AbstractMassEditVM 
  /// provides the "how", in a more or less generic fashion.
  /// </summary>
  public abstract class AbstractMassEmployeeEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST> where T_REQUEST : IMassEditRequest
  {
    /// <summary>
    /// Errors from the last send, one entry per failed item and field; null until
    /// SendUpdateGroupToService has run.
    /// </summary>
    private List<(int ItemIdx, int FieldId, ConditionInfo Condition)> mErrorList;

    protected AbstractMassEmployeeEditVM(T_REQUEST editRequest, IDisplayManagerInfo info)
      : base(editRequest, GUIStrings.Editing + ": " + GUIStrings.Employees, info)
    { }

    protected abstract string UpdateTypeLabel { get; }

    protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
    {
      return mEditRequest.EditTargets.Select(et => ConvertToEmployeeUpdateEditItem(et)).ToList();
    }

    protected override string GetUserPromptToConfirm(int itemCount)
    {
      return $"{UpdateTypeLabel}: {itemCount} {GUIStrings.Employees}?";
    }

    protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
    {
      mErrorList = SendMassUpdatesToService(massUpdates.ToList(),
        (List<IMassEditItem> updates) => SendEmployeeUpdatesToService(updates), null, 50);
      // True when at least one error came back for this group.
      return (mErrorList.Count() > 0);
    }

    protected override List<string> ReportFailureExplanation()
    {
      return FormatFailureExplanation(mErrorList, GUIStrings.Employees).ToList();
    }

    internal static IMassEditItem ConvertToEmployeeUpdateEditItem(BaseObjectTarget target)
    {
      if (target is AbstractEmployeeMassEditTarget updateTarget)
      {
        // Every converted target is placed at the root location, not at its own home location.
        return new MassEditItem<WcfEmployeeUpdate>(EventLog.ROOT_LOCATION_ID, updateTarget.GetEmployeeUpdate());
      }

      // Targets of any other type become prohibited items, so nothing is sent for them.
      return new MassEditItem<WcfEmployeeUpdate>(ChangeProhibitedReasons.NoChangeAvailable);
    }

    private void SendEmployeeUpdatesToService(List<IMassEditItem> updates)
    {
      // The cast holds only while every item was built as a MassEditItem<WcfEmployeeUpdate>.
      var employeeUpdates = new GuiShared.GuiUpdaters.EmployeeGuiUpdates(updates.Select(u => ((MassEditItem<WcfEmployeeUpdate>)u).Update).ToList());
      employeeUpdates.SendUpdateToService(Info);
    }
  }
}
