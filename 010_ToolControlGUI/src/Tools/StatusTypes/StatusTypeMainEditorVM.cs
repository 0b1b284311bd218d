/*
 * Edits status types through a main editor view model that owns one info child editor and puts a
 * confirmation dialog in front of every save. GetUpdate returns nothing itself. It launches the
 * dialog, and only a confirmed answer builds a StatusTypeGuiUpdater from the info editor's current
 * values. That updater goes to the caller's callback inside the exception display handler.
 */
using System;
using Common;
using GuiShared;
using GuiShared.GuiUpdaters;
using GuiShared.ViewModels;
using ToolControlGUI.AdminClient;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.StatusTypes
{
   public class StatusTypeMainEditorVM : AbstractMainEditorVM
   {
      public StatusTypeMainEditorVM(IDisplayManagerInfo info)
         : base(info, 0, true)
      {
         InfoEditor = new StatusTypeInfoEditorVM(info);
         AddChildEditor(InfoEditor);
      }

      public StatusTypeInfoEditorVM InfoEditor { get; }

      public override void GetUpdate(System.Action<IGuiUpdaterManager> callback)
      {
         Log.Write("Asking user to confirm save changes");
         var dialog = new DialogOverlayVM(GUIStrings.StatusTypeSaveChangesPrompt,
            Info, delegate (bool x) { OnUserConfirmSaveChanges(callback, x); }, 0, false);
         dialog.Launch();
      }
      
      private void OnUserConfirmSaveChanges(System.Action<IGuiUpdaterManager> callback, bool confirmed)
      {
         Log.Write($"User response {confirmed}");
         // A declined dialog ends here, so the callback is never called and nothing is saved.
         if (confirmed)
         {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.StatusTypeSaveChangesException,
                  Info, () => callback(new StatusTypeGuiUpdater(InfoEditor.GetUpdateInfo())));
         }
      }

      protected override int GetLocationIdForNewSelection(IScreenObject newSelection)
      {
         // Every selection maps to the event log root location, whatever was selected.
         return ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
      }
   }
}
