/*
 * Lets the user confirm, one pocket at a time, which return candidate belongs to each pocket still
 * needing confirmation. The return candidates become the selectable items, and the prompt and
 * first region of interest come from the head of the pocket list. Each selection confirms the head
 * pocket and removes both it and the chosen candidate. It then either moves the region to the next
 * pocket or finishes successfully once the list is empty.
 */
using System.Collections.Generic;
using Common;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using GuiShared;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.EventLog.Events.Device;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;

namespace ToolControlDevice.Hardware.Toolbox
{
   public class PickPocketFromReturnCandidatesVM: AbstractPickToolForPocket<ToolDetectData>
   {
      private readonly List<ToolDetectData> mPocketsNeedingMatch;

      /// <summary>
      /// Reads PocketsNeedingConfirm[0] for both the prompt text and the pocket ID, so the set must
      /// hold at least one pocket.
      /// </summary>
      public PickPocketFromReturnCandidatesVM(ToolConfirmSet confirmSet, System.Windows.Media.ImageSource drawerImage, IDeviceInfo info, System.Action<bool> callback)
         :base(confirmSet.ReturnCandidates, drawerImage, info, ToolControlSystem.LocalizedText.GUIStrings.ConfirmToolInPocketMessage+": "+confirmSet.PocketsNeedingConfirm[0].ToolData.DisplayName+"\n"+ToolControlSystem.LocalizedText.GUIStrings.TapToConfirmTool, ToolControlSystem.LocalizedText.GUIStrings.DontKnow, confirmSet.PocketsNeedingConfirm[0].PocketData.Cache.PocketID, callback)
      {
         // Keeps the same list object, so each RemoveAt during selection also shrinks
         // confirmSet.PocketsNeedingConfirm.
         mPocketsNeedingMatch = confirmSet.PocketsNeedingConfirm;
      }

      protected override void Finish(bool successfulFinish)
      {
         // Clears any highlight left on the remaining candidates before the base class finishes.
         foreach(ToolDetectData d in Items)
            d.IsSelected = false;

         base.Finish(successfulFinish);
      }

      protected override void SelectItemCommandExecute(ToolDetectData selectedChoice)
      {
         mInfo.ErrorHandlerFactory.Invoke(() =>
         {
            if(selectedChoice == null)
            {
               Log.Write(Log.Type.Error, "Did not expect null selection here");
               return;
            }

            // Always works on the head of the list, which is the pocket whose region is currently
            // shown.
            var top = mPocketsNeedingMatch[0];
            if(top.Confirmed)
            {
               Log.Write(Log.Type.Error, "Did not expect already confirmed pocket here. Likely double selection. Exiting");
               return;
            }

            // When the user picked a candidate from a different pocket, the head pocket's data is
            // swapped with that candidate before it is logged and confirmed.
            if(selectedChoice.PocketData.Cache.PocketID != top.PocketData.Cache.PocketID)
               top.SwapPockets(selectedChoice);


            mInfo.SaveEventLogToDatabase(ToolControlSystem.EventLog.Events.Device.ToolConfirmationLogBuilder.ToolInfoConfirmAccepted(mInfo.EventInfo, (System.DateTime?)System.DateTime.UtcNow, top.ToolData.IssuedTool?.IssuedTool.EmployeeId,
               top.ToolData.Id, top.ToolData.ToolInfo.HomeLocationID, top.ToolData.Drawer, top.ToolData.IssuedTool?.IssuedTool.LocationId, top.ToolData.IssuedTool?.IssuedTool.GenericId,
               top.ToolData.IssuedTool?.IssuedTool.WorkOrder, null));
            
            // Marks the head pocket as confirmed by hand and not issued, then drops it from the
            // pending list.
            top.Confirmed = true;
            top.ManuallyConfirmed = true;
            top.MultipleOptionsNotSelected = false;
            top.Issued = false;
            mPocketsNeedingMatch.RemoveAt(0);
            // Highlights the choice for 250 ms before removing it from the items, so it stays
            // visible for a moment before it disappears.
            selectedChoice.IsSelected = true;
            System.Threading.Thread.Sleep(250);
            Items.Remove(selectedChoice);
            selectedChoice.IsSelected = false;
            // Example: with two pending pockets, the first selection moves the region to the
            // second pocket, and the second selection calls Finish(true).
            if(mPocketsNeedingMatch.Count == 0)
            {
               Finish(true);
               return;
            }

            UpdateRoiForPocket(mPocketsNeedingMatch[0].PocketData.Cache.PocketID);
         }, ToolControlSystem.Enums.ConditionLocations.HostHandlerPickPocketConfirmSelect);
      }
   }

}
