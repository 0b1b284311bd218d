using ToolControlGUI.Shared;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.ToolCrib;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;
using Database;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using LocalizedText = ToolControlSystem.LocalizedText.GUIStrings;
using Common;
using System.ServiceModel;
using Newtonsoft.Json;
using ToolControlGUI.Tools.Filters;
using System.Data.Common;
using System.Linq;
using System.Collections.Generic;

namespace ToolControlGUI.Tools
{
   public class DelayedCommitToolDisplayListVM:AbstractToolDisplayListVM
   {
      protected readonly int mDeviceToolId;
      int mDeactivatedChangedToolCount;
      public DelayedCommitToolDisplayListVM(IDisplayManagerInfo info, WcfEmployee employee, int deviceLocationId)
         :base(info, employee, deviceLocationId)
      {
         using (var connection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            connection.Open();
            // This throws if the location has no device or the device has no ToolId. The device
            // tool id is needed for the alert check in Refresh.
            mDeviceToolId = new WcfDeviceGetter(connection)
               .GetByInventoryLocationId(deviceLocationId)
               .ToolId
               .Value;
         }

         // Tools built by the base constructor get their callbacks here. Tools added later have to
         // be passed to AddToolCallbacks on their own.
         foreach (ToolDisplay tool in Tools)
         {
            AddToolCallbacks(tool);
         }
      }

      // This uses the properties of the parent to update the children. Used after Load or after the screen is Refreshed
      // to insure that the children property fields are up-to-date.
      // We do not expect the parent to be out-of-sync, so we do not need the child to property change to pass
      // back to the parent.
      public void HandleChildrenWhenParentChanges(ToolDisplay tool)
      {
         if (!tool.IsKit)
         {
            return;
         }

         var issuedToolIsChanged = tool.IssuedToolIsChanged;
         // Both flags are read once from the parent before the walk, so every descendant sees the
         // same state.
         var isIssuing = tool.QuantityToIssue > 0; // This flag will be left high if we are major issuing
         var isReturning = tool.QuantityToReturn > 0;

         // This walks the kit tree by ParentToolID. It recurses into child kits only when the
         // child is not issued, so issued sub-kits and their descendants are skipped.
         void HandleChildrenProperties(ToolDisplay kit)
         {
            var children = Tools.Where(x => x.ToolInfo.ParentToolID == kit.Id);
            foreach (var child in children.ToList())
            {
               if (!child.IsIssued)
               {
                  if (issuedToolIsChanged)
                  {
                     if (isIssuing)
                     {
                        child.IssueWithParentConditionCheck();

                        if (child.MasterTool.IssueVerify.HasValue)
                        {
                           if ((child.MasterTool.IssueBehavior.IsDurable() && child.IssuedTool == null) || child.QuantityAvailable > 0)
                           {
                              child.IssuedStateChange_VerificationUpdate?.Invoke(child, true, true);
                           }
                        }
                     }

                     if (isReturning)
                     {
                        if (child.MasterTool.ReturnVerify.HasValue)
                        {
                           if ((child.MasterTool.IssueBehavior.IsDurable() && child.IssuedTool == null) || (child.MasterTool.IssueBehavior == IssueBehavior.Consumable && child.QuantityToReturn > 0))
                           {
                              child.IssuedStateChange_VerificationUpdate?.Invoke(child, false, true);
                           }
                        }
                     }
                  }
                  else
                  {
                     // This might be NULL the HandlingChildTools will use the child properties
                     child.IssuedStateChange_VerificationUpdate?.Invoke(child, null, true);
                  }

                  if (child is ToolParentDisplay)
                  {
                     HandleChildrenProperties(child);
                  }
               }
            }
         }

         HandleChildrenProperties(tool);
      }


      protected override void ToolUpdateHandler(DbConnection dbConnection, List<int> updates, bool updateWasManuallyForced)
      {
         base.ToolUpdateHandler(dbConnection, updates, updateWasManuallyForced);

         if(mDeactivatedChangedToolCount > 0)
         {
            new MessageOverlayVM($"{LocalizedText.ExternalToolUpdate_EditsDiscarded} ({LocalizedText.Count} = {mDeactivatedChangedToolCount})", mInfo).Launch();
         }

         // Always clear this...we only care about the last one of a set of updates
         mDeactivatedChangedToolCount = 0;
      }

      /// <summary>
      /// While the user has unsaved edits on a tool, an outside update is ignored unless the new
      /// tool is missing or deactivated. In that case the update still goes through and is counted
      /// so the user is warned. A forced update always goes through.
      /// </summary>
      protected override void ToolUpdateHandler(ToolDisplay oldTool, ToolDisplay newTool, bool deferListRefresh, bool updateWasManuallyForced)
      {
         // if this was manually forced then it is the equivalent of the user hitting the refresh button
         // force the entire thing inn that situation
         if (oldTool?.IsChanged == true && !updateWasManuallyForced)
         {
            if (oldTool.IsChanged)
            {
               // We will let the Deactivation handle itself, but we will supress the other actions such as IssuedToolUpdate
               // Because we cannot interfere with the users edits
               if (newTool?.ToolInfo?.Deactivated != false)
               {
                  mDeactivatedChangedToolCount++;
                  
                  // The deactivation part will still proceed quietly
                  base.ToolUpdateHandler(oldTool, newTool, deferListRefresh, updateWasManuallyForced);
               }
            }
         }
         else // this was manually forced ...we want to front a dialog
         {
            base.ToolUpdateHandler(oldTool, newTool, deferListRefresh, updateWasManuallyForced);
         }
      }

      public void ReloadAllChangedTools()
      {
         // Passing true marks these as forced, so the edited tools are replaced even though they
         // have unsaved changes.
         var forceThese = Tools.Where(t => t.IsChanged).Select(t => t.Id).ToList();

         OnToolUpdateEvent(forceThese, true);
      }

      protected void AddToolCallbacks(ToolDisplay tool)
      {
         ToolCallbacks.AddCallbacks(mInfo, tool, id => Tools.FirstOrDefault(t => t.Id == id));

         if (tool is ToolParentDisplay parentTool)
         {
            parentTool.KitInspectionCallback = (theTool, previousFinishType, postVerificationCallback, issuedOverride, skipInspections) =>
            {
               new ParentInspectionManager(mInfo, theTool, Tools, postVerificationCallback, Employee, previousFinishType, issuedOverride, skipInspections);
            };
         }
      }

      protected override void Refresh(bool rebuildList = false)
      {
         // The alert state is re-read from the database on every refresh, including the ones that
         // end up merged into a pending refresh.
         this.AllUsersStats.DeviceHasAlerts= DeviceStatusHelper.IsDeviceStatusAlerted(mInfo, mDeviceToolId);
         base.Refresh(rebuildList);
      }

      protected override IEnumerable<ToolDisplay> VerificationOnDemandCandidates(int? employeeId)
      {
         return Tools.OnDemandVerificationCandidates_ToolCrib(employeeId);
      }

      protected override void HandleOnDemandConfirmVerificationRequest()
      {
         Tools.LaunchOnDemandVerification_ToolCrib(mInfo, GetShownEmployeeId(), () => { Refresh(); });
      }

      protected override void LaunchToolSearchVM(FilterInventoryPreActivateModes mode)
      {
         new ToolSearchDelayedCommitVM(Tools, mInfo, mode, (ShowCurrentUser && mode != FilterInventoryPreActivateModes.NoFilter) ? Employee.Id : (int?)null, Employee).Launch();
      }
   }
}
