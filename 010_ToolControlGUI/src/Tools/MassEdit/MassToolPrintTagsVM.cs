/*
 * Prints barcode tags for a set of tools as a mass edit. Each target becomes a
 * PrintTagMassEditItem that holds the tool and its master tool; it is marked unsupported when no
 * tag can be generated or the tag is longer than 9 characters. Before sending,
 * PerformAdditionalProcessingToListOfUpdates runs the label maker's user prompts and blocks until
 * they finish. It then replaces the supported items with ones carrying header data and stores the
 * chosen field type. SendUpdateToDevice prints each tag with its field data and that field type.
 */
using Database;
using Database.Getters;
using Database.Update;
using ToolControlGUI.Printer;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using GuiShared;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Threading;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Tools.MassEdit
{
   public class MassToolPrintTagsVM : AbstractMassToolEditVM<HotLinkEditInfo>
   {
      private WcfToolGetter mToolGetter;
      private WcfMasterToolGetter mMasterToolGetter;
      /// <summary>
      /// Null until the prompt callback sets it; it is then passed to every Print call.
      /// </summary>
      private FieldTypes? mFieldType;

      protected override string UpdateTypeLabel { get; } = GUIStrings.PrintTags;

      public MassToolPrintTagsVM(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1) : base(editRequest, info, localDeviceId)
      {
      }

      /// <summary>
      /// Builds a menu item from the tool IDs and reuses its edit operation, so every target has
      /// home location -1.
      /// </summary>
      public MassToolPrintTagsVM(List<int> toolIds, IDisplayManagerInfo info, int localDeviceId = -1) : this(GetHotLinkMenuItem(toolIds).CommandData.EditOperation, info, localDeviceId)
      {
      }

      protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
      {
         // Both getters are created on the first item and reused for later items, keeping the
         // connection they were built with.
         mToolGetter ??= new WcfToolGetter(dbConnection);
         var tool = mToolGetter.GetByPrimaryKey(target.Id);

         mMasterToolGetter ??= new WcfMasterToolGetter(dbConnection, mInfo.UserDefinedFieldCache);

         var masterTool = mMasterToolGetter.GetByPrimaryKey(tool.MasterToolID);
         return new PrintTagMassEditItem(tool, masterTool);
      }

      protected override bool PerformAdditionalProcessingToListOfUpdates(List<IMassEditItem> massEditItems)
      {
         // Only supported items go to the prompts; unsupported items stay in the list untouched.
         var updates = massEditItems.Where(item => !item.IsUnsupportedRequest).Cast<PrintTagMassEditItem>().ToList();
         if (updates.Count == 0)
         {  // No valid data to process
            // With nothing to print, returning true lets the operation continue without prompting.
            return true;
         }
         string[] titles = null;
         using (var dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
         {
            dbConnection.Open();
            titles = new ServiceParametersDb(dbConnection).GetUserDefinedFieldTitles();
         }

         var success = false;
         // The completion callback and the cancel callback both set this event, so WaitOne below
         // returns in either case. On cancel, success stays false.
         using var resetEvent = new ManualResetEvent(false);
         BarcodeLabelMaker.HandleUserPrompts(mInfo, updates.Select(item => (item.Update.tool, item.Update.masterTool)).ToList(), titles, (fieldType, labelData) =>
         {
            ExceptionHelper.ExceptionDisplayHandler(ConditionLocations.Creation_Tools_MassEdit_MassToolPrintTagsVM_800X, mInfo, () =>
               {
                  try
                  {
                     mFieldType = fieldType;
                     // Swaps every supported item for a new one built from labelData, which is
                     // validated again by the constructor; unsupported items are kept so they can
                     // still be reported.
                     massEditItems.RemoveAll(item => !item.IsUnsupportedRequest);
                     massEditItems.AddRange(labelData.Select(ld => new PrintTagMassEditItem(ld.tool, ld.masterTool, ld.headerData)));
                     success = true;
                  }
                  finally
                  {
                     // Kept in finally so that an exception while rebuilding the list still
                     // releases the thread blocked in WaitOne.
                     resetEvent.Set();
                  }
               });
         }, () => resetEvent.Set());
         resetEvent.WaitOne();

         return success;
      }

      protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
      {
         // deviceLocationId is not used, so every device group goes through the same label printer
         // with the stored field type.
         BarcodeLabelMaker.Print(mInfo, updates.Cast<PrintTagMassEditItem>().Select(item => (item.GetTag(), item.Update.fieldData)).ToList(), mFieldType);
      }

      public static HotLinkMenuItemVM GetHotLinkMenuItem(WcfTool tool, WcfMasterTool masterTool)
      {
         var tag = tool.GetTag(masterTool);
         // A tool without a tag gets no menu entry, so callers must handle null.
         if (tag == null)
         {
            return null;
         }
         return GetHotLinkMenuItem(new List<BaseObjectTarget>() { new BaseObjectTarget(tool.ID, tool.HomeLocationID) }, $"{GUIStrings.PrintTag} {tag}");
      }

      public static HotLinkMenuItemVM GetHotLinkMenuItem(List<HotLinkOption> hotLinkOptions)
      {
         return GetHotLinkMenuItem(hotLinkOptions.Cast<BaseObjectTarget>().ToList());
      }

      public static HotLinkMenuItemVM GetHotLinkMenuItem(List<int> toolIds)
      {
         // Bare tool IDs have no known home location, so each target gets -1.
         return GetHotLinkMenuItem(toolIds.Select(id => new BaseObjectTarget(id, -1)).ToList());
      }

      private static HotLinkMenuItemVM GetHotLinkMenuItem(List<BaseObjectTarget> toolTargets, string displayText = null)
      {
         // Without explicit text, the label shows the target count.
         displayText = displayText ?? $"{GUIStrings.PrintTags}: ({toolTargets.Count} {GUIStrings.Tools})";
         return new HotLinkMenuItemVM(displayText, HotLinkMenuGroupTypes.PrintTag, -1, toolTargets);
      }

      private class PrintTagMassEditItem : MassEditItem<(WcfTool tool, WcfMasterTool masterTool, string fieldData)>
      {
         public PrintTagMassEditItem(WcfTool tool, WcfMasterTool masterTool, string headerData= null) 
            : base((tool, masterTool, headerData), IsTagValid(tool, masterTool))
         {
         }

         public string GetTag()
         {
            return Update.tool.GetTag(Update.masterTool);
         }

         private static ChangeProhibitedReasons? IsTagValid(WcfTool tool, WcfMasterTool masterTool)
         {
            var outbarcode = tool.GetTag(masterTool);
            if (outbarcode == null)
            {
               return ChangeProhibitedReasons.UnableToGenerateTag;
            }

            // Tags longer than nine characters are rejected, so a 10-character tag yields
            // TagTooLong; a null tag has already been caught above.
            if (outbarcode.Length > 9)
            {
               return ChangeProhibitedReasons.TagTooLong;
            }
            // Null means the tag is valid and the item is supported.
            return null;
         }
      }
   }
}
