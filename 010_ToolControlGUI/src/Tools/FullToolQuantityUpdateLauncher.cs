/*
 * Loads one tool by its id from the database and, when it is found, opens an overlay where the
 * user edits its quantity. When the overlay returns a quantity that differs from the stored one,
 * the tool's info is updated and sent through ToolChangeUpdaterFactory as a tool change, along
 * with the device location and the given local location. The work in the callback runs through the
 * error handler factory for the listed condition locations.
 */
using Database;
using Database.DisplayClasses;
using Database.Getters;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Tools.Filters;
using Common;
using ToolControlSystem.Wcf;
using System.Data.Common;
using LocalizedText = ToolControlSystem.LocalizedText.GUIStrings;
using ToolControlSystem.Enums;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlSystem.LocalizedText;
using System.Linq;

namespace ToolControlGUI.Tools
{
   public static class FullToolQuantityUpdateLauncher
   {
      public static void Launch(IDisplayManagerInfo info, int toolId, int localLocationId = -1)
      {
         ToolDisplay tool;
         using (DbConnection dbConnection = DalFactory.GetDbConnection(info.DbConnectionString))
         {
            dbConnection.Open();
            tool = new ToolDisplayGetter(dbConnection, info.UserDefinedFieldCache)
               .GetByPrimaryKey(toolId);
         }

         // A missing tool shows an error overlay and no quantity overlay is opened.
         if (tool == null)
         {
            new MessageOverlayVM($"{GUIStrings.Error}: {GUIStrings.Tool} ({GUIStrings.NotAvailable})", info).Launch();

            return;
         }

         var updateOverlay = new ToolQuantityUpdateOverlayVM(info, tool, newQuantity =>
         {
            info.ErrorHandlerFactory.Invoke(() =>
            {
               // An unchanged quantity sends no update.
               if (newQuantity == tool.ToolInfo.Quantity)
               {
                  Log.Write("User did not make a change to the quantity so we are done.");
                  return; // Do Nothing
               }

               Log.Write($"FullToolQuantityUpdateOverlayVM got a new quantity back from the child VM: {newQuantity}");
               tool.ToolInfo.Quantity = newQuantity;

               // The change carries the whole ToolInfo, with the new quantity already written into
               // it.
               var toolChange = new WcfToolChangeUpdate(tool.Id, tool.ToolInfo);

               ToolChangeUpdaterFactory.ExecuteUpdater(info, toolChange, tool.ToolInfo.DeviceLocationID, localLocationId);
            },
            ConditionLocations.ToolDed | ConditionLocations.AllToolCribDlgs);
         }, true);
         updateOverlay.Launch();
      }
   }

}
