using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using ToolControlSystem;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.EventLog;
using ToolControlGUI.Shared;
using GuiShared;
using GuiShared.GuiUpdaters;
using System.Data;

namespace ToolControlGUI.MasterTools
{
    public abstract class AbstractMassMasterToolEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST>
        where T_REQUEST : IMassEditRequest
    {
        private List<(int, int, ConditionInfo)> mErrorList;

        protected abstract string UpdateTypeLabel { get; }

        protected AbstractMassMasterToolEditVM(T_REQUEST editRequest, IDisplayManagerInfo info) : 
            base(editRequest, $"{GUIStrings.Editing}: {GUIStrings.MasterTools}", info)
        {
        }

        protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
        {
            // Get all UDFs - There are so few master tools that this operation is relatively quick
            // Doing this once up here prevents duplicating this query in the the mass edit items map function below
            int[] userDefinedFieldIndeces = Info.UserDefinedFieldCache.GetAllUserDefinedFields(dbConnection).Select(u => u.ID).ToArray();

            // Each edit target maps to exactly one item. Targets of any other type become
            // UNKNOWN-prohibited items instead of throwing.
            return mEditRequest.EditTargets.Select(et => MapEditTargetToEditItem(et)).ToList();

            // Local function
            // Maps any changes (edit targets) to mass edit items. In the data structure it Doesn't 
            // matter too much what is mapped as target update data - but the data structure needs
            // to match the method that the updates will be passed to (continued in other callbacks
            // coded below)
            IMassEditItem MapEditTargetToEditItem(BaseObjectTarget target)
            {
                if (!(target is MasterToolFieldMassEditTarget t))
                {
                    return new MassEditItem<WcfMasterToolUpdate>(ChangeProhibitedReasons.UNKNOWN);
                }

                // Every update carries the full field ID list, captured once above.
                return new MassEditItem<WcfMasterToolUpdate>(EventLog.ROOT_LOCATION_ID,
                                                             new WcfMasterToolUpdate(t.GetUpdatedMasterTool(), userDefinedFieldIndeces));
            }
        }


        protected override string GetUserPromptToConfirm(int itemCount)
        {
            return $"{UpdateTypeLabel}: {itemCount} {GUIStrings.MasterTools}?";
        }


        protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
        {
            mErrorList = SendMassUpdatesToService(massUpdates.ToList(),
                                                  updates => SendUpdatesToService(updates));
            // Returns true when any update failed. The errors are kept for
            // ReportFailureExplanation.
            return mErrorList.Count() > 0;
        }


        protected override List<string> ReportFailureExplanation()
        {
            return FormatFailureExplanation(mErrorList, GUIStrings.MasterTools).ToList();
        }

        private void SendUpdatesToService(List<IMassEditItem> updates)
        {
            // The cast assumes every item was produced by MassEditItemsGetter as
            // MassEditItem<WcfMasterToolUpdate>.
            new MasterToolGuiUpdater(updates.Select(u => ((MassEditItem<WcfMasterToolUpdate>)u).Update).ToList(), 
                                     Info.GuiType.HasDeviceDb() ? (int?)Info.EventInfo.DeviceLocationId : null, Info.UserDefinedFieldCache).SendUpdateToService(Info);
        }
    }
}
