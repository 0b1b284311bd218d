/*
 * Chooses the view model that carries out a bulk hot-link operation, based on the edit type. For
 * Scrap and AddToGroup, it also looks at the object type of the first edit target, which decides
 * the handler for the whole request. Tool operations receive localDeviceId, while employee,
 * location, master-tool and group handlers are built without it. An unknown object type under
 * Scrap or AddToGroup throws NotImplementedException. Scrapping a location that is not a work
 * location, or any unlisted edit type, throws NotSupportedException.
 */
using System;
using ToolControlGUI.Employees;
using ToolControlGUI.Employees.Groups;
using ToolControlGUI.MasterTools;
using ToolControlGUI.Locations.WorkLocations;
using ToolControlGUI.Tools.InProcess;
using ToolControlGUI.Tools.ToolResponsibility;
using ToolControlGUI.Tools.ToolStatus;
using ToolControlSystem.Enums;
using GuiShared;
using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.Tools.MassEdit
{
   public static class MassToolEditFactory
   {
      /// <summary>
      /// localDeviceId defaults to -1 and is passed only to the tool-based view models.
      /// </summary>
      public static ILaunchAndExecute GetHotLinkMassToolEditUpdater(HotLinkEditInfo editRequest, IDisplayManagerInfo info, int localDeviceId = -1)
      {
         switch (editRequest.EditType)
         {
            case HotLinkMenuGroupTypes.Scrap:
               // The as cast gives a null ObjectType when the first target is not a HotLinkOption,
               // so no case matches and the NotImplementedException below is thrown. An empty
               // EditTargets list fails at the indexer instead.
               switch ((editRequest.EditTargets[0] as HotLinkOption)?.ObjectType)
               {
                  case HotLinkObjectTypes.Tool:
                     return new MassToolScrapVM(editRequest, info, localDeviceId);
                  case HotLinkObjectTypes.Employee:
                     return new MassEmployeeScrapVM(editRequest, info);
                  case HotLinkObjectTypes.Location:
                     // Only work locations can be scrapped in bulk; any other location type
                     // is rejected as unsupported.
                     return ((LocationHotLinkOption) editRequest.EditTargets[0]).LocationType == LocationTypes.WorkLocation ? 
                        (ILaunchAndExecute) new MassWorkLocationScrapVM(editRequest, info) : 
                        throw new NotSupportedException(editRequest.EditType.ToString());
                  case HotLinkObjectTypes.MasterTool:
                     return new MassMasterToolScrapVM(editRequest, info);
               }
               // Reached when the object type is null or is not one of the four scrappable kinds.
               throw new NotImplementedException(editRequest.EditType.ToString());
            case HotLinkMenuGroupTypes.ClearStatus:
               return new MassToolStatusUpdateVM(editRequest, info, localDeviceId);
            case HotLinkMenuGroupTypes.TransferHomeLocation:
               return new MassMoveHomeLocationVM(editRequest, info, localDeviceId);
            case HotLinkMenuGroupTypes.DeliverTo:
               return new MassToolDeliveryVM(editRequest, info, localDeviceId);
            case HotLinkMenuGroupTypes.CompleteProcess:
               return new MassCompleteProcessVM(editRequest, info, localDeviceId);
            case HotLinkMenuGroupTypes.PrintTag:
               return new MassToolPrintTagsVM(editRequest, info, localDeviceId);
            case HotLinkMenuGroupTypes.AddToGroup:
               // Only employees and master tools can be added to groups in bulk.
               switch ((editRequest.EditTargets[0] as HotLinkOption)?.ObjectType)
               {
                  case HotLinkObjectTypes.Employee:
                     return new MassAddEmployeesToGroupVM(editRequest, info);
                  case HotLinkObjectTypes.MasterTool:
                     return new MassAddMasterToolsToCategoryVM(editRequest, info);
               }
               // Reached for tools, locations, a null object type or any other kind under
               // AddToGroup.
               throw new NotImplementedException(editRequest.EditType.ToString());
            // Edit types without a bulk handler.
            default:
               throw new NotSupportedException(editRequest.EditType.ToString());
         }
      }
   }
}
