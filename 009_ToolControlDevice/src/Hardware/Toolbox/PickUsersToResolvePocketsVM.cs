/*
 * Shows the employee candidates as a multi-select list and enables finishing only when the chosen
 * employees can account for every pocket awaiting manual confirmation.
 */
using System.Collections.Generic;
using System.Linq;
using GuiShared;
using static GuiShared.Events;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.Wcf;
using static ToolControlDevice.Hardware.Toolbox.ToolDetectionMonitor;

namespace ToolControlDevice.Hardware.Toolbox
{
   public class PickUsersToResolvePocketsVM: MultiItemSelectVM
   {
      private readonly List<ToolConfirmSet> mSetsNeedingManualConfirm;

      public PickUsersToResolvePocketsVM(List<WcfEmployee> userCandidates, List<ToolConfirmSet> setsNeedingManualConfirm, IDeviceInfo info, System.Action<List<IScreenObject>> callback)
         :base(info, EnumStrings.SoundFiles_PickUsersForReturn, userCandidates.Select((uc)=>new SelectableScreenObject(uc)), callback)
      {
         mSetsNeedingManualConfirm = setsNeedingManualConfirm;
         // Plays the prompt to scan an employee card as soon as the list is built.
         Info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(SoundFiles.ScanYourEmployeeIdCardOnTheLeftsideReader));
      }

      protected override bool FinishCanExecute()
      {
         // Gathers the Ids of all currently selected employees.
         var selected = Items.Where((i) => i.IsSelected).Select((i) => i.Id).ToList();
         foreach(var c in mSetsNeedingManualConfirm)
         {
            // Each set needs a potential return count at least equal to its pending pockets. For
            // example, 3 pending pockets with a count of 2 block finishing. With no sets the loop
            // is skipped and finishing is allowed.
            if(c.PotentialReturnCountForEmployeeList(selected) < c.PocketsNeedingConfirm.Count)
               return false;
         }
         return true;
      }
   }
}
