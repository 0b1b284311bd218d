/*
 * Moves kits out of the database into CSV files and back during a service join. ExportKitsToFile
 * writes one file for each pocketed kit, named by drawer and foam s-number. It also writes one
 * shared file in which each pocketless top-level kit is followed by its nested children, and it
 * can then deactivate the exported tools. UpdateInfo must run before either reimport method,
 * because it stores the join info and builds the display-manager facade that the silent importers
 * use. The reimport methods read the files the export wrote and delete each file once it has been
 * handled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using Database.Getters;
using Database.DisplayClasses;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Tools.ParentChild;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.Shared.Importers;
using Database.ChangeLogging;
using Common;
using GuiShared;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;

namespace ToolControlDevice.ServiceInterface
{
    public class JoinServiceKitHandler : IJoinServiceKitHandler
    {
        /// <summary>
        /// The device's own display info, which each facade wraps rather than replaces.
        /// </summary>
        IDisplayManagerInfo mActualInfo;
        /// <summary>
        /// Null until UpdateInfo runs; both reimport methods pass it to the importer.
        /// </summary>
        IDisplayManagerInfo mFacadeInfo;
        WcfDeviceJoinServiceInfo mJoinServiceInfo;

        public JoinServiceKitHandler(IDisplayManagerInfo info)
        {
            mActualInfo = info;
        }

        public void UpdateInfo(WcfDeviceJoinServiceInfo joinServiceInfo, IDeviceService deviceService, IFileStreamService streamService)
        {
            mJoinServiceInfo = joinServiceInfo;
            // A new facade is built on each call, so a later UpdateInfo replaces the location,
            // employee and service interfaces rather than merging with the earlier ones.
            mFacadeInfo = new JoinServiceDisplayManagerFacade(mActualInfo, joinServiceInfo.JoiningLocationId, joinServiceInfo.JoiningEmployeeId, deviceService, streamService);
        }

        public void ExportKitsToFile(System.Data.Common.DbConnection dbConnection, int employeeId, IUserDefinedFieldCacheProvider udfCache, bool deactivatePostExport = false)
        {
            var cache = new ToolDisplayCache(dbConnection, udfCache);
            // Every tool is loaded once together with its master tool; all the filtering below
            // runs in memory on this list.
            var tools = new WcfToolDisplayGetter(dbConnection, udfCache, cache.StatusTypes.ToList()).GetAll();
            // A kit is a Kit tool; pocketed kits are exported one file per pocket, keyed by
            // drawer and foam s-number.
            var kitsInPockets = tools.Where(t => t.MasterTool.IssueBehavior == ToolControlSystem.Enums.IssueBehavior.Kit && t.Tool.PocketID != null).ToList();
            // Only top-level pocketless kits are taken here; nested kits are reached
            // through their parents' children.
            var kitsWithoutPockets = tools.Where(t => t.MasterTool.IssueBehavior == ToolControlSystem.Enums.IssueBehavior.Kit && t.Tool.PocketID == null && t.Tool.ParentToolID == null).ToList();
            // Every tool that has a parent, whether or not it is a kit child. AddKitChildrenToList
            // looks children up here, and the deactivation step reuses this list.
            var childTools = tools.Where(c => c.Tool.ParentToolID != null).ToList();

            var kitChildrenGetter = new WcfToolsParentChildGetter(dbConnection);
            var locGenericGetter = new WcfLocationGenericGetter(dbConnection);
            var toolDisplayGetter = new ToolDisplayGetter(dbConnection, udfCache);
            // Appends a kit's children depth first: when a child is itself a kit, its own children
            // follow it at once. For kit 10 with children 11 (a kit holding 12) and 13, the list
            // gets 11, 12, 13.
            void AddKitChildrenToList(List<AbstractToolDisplay> childList, int parentId)
            {
                var children = kitChildrenGetter.FilterByParentId(parentId);

                foreach (var child in children)
                {
                    // First throws InvalidOperationException if a child id from the parent-child
                    // getter has no match among the loaded tools that have a parent.
                    var childWcfTool = childTools.First(c => c.Tool.ID == child.Id);

                    // Each child row carries the shared cache and condition OK; the location
                    // generic is looked up only when the parent-child link has one.
                    childList.Add(new ChildDisplay(
                        dbConnection,
                        childWcfTool.MasterTool,
                        toolDisplayGetter.GetByPrimaryKey(childWcfTool.Tool.ID),
                        child.LocationGenericsId.HasValue ? locGenericGetter.GetByPrimaryKey(child.LocationGenericsId.Value) : null,
                        0,
                        null,
                        ChildConditions.OK,
                        cache
                     ));

                    if (childWcfTool.MasterTool.IssueBehavior == ToolControlSystem.Enums.IssueBehavior.Kit)
                    {
                        AddKitChildrenToList(childList, childWcfTool.Tool.ID);
                    }
                }
            }

            if (kitsInPockets.Count > 0)
            {
                Log.Write($"Exporting {kitsInPockets.Count} kits in pockets");

                foreach (var kit in kitsInPockets)
                {
                    List<AbstractToolDisplay> childDisplayList = new List<AbstractToolDisplay>();
                    // A kit with no children writes no file.
                    AddKitChildrenToList(childDisplayList, kit.Tool.ID);

                    if (childDisplayList.Count > 0)
                    {
                        if (kit.Pocket.FoamFileSNumber == null) // shouldn't be possible...
                        {
                            Log.Write(Log.Type.Error, $"Parent kit in pocket has null s-number! toolID: {kit.Tool.ID} pocketID: {kit.Pocket.ID}");
                            // The exception ends the whole export, and files already written for
                            // earlier pockets stay on disk.
                            throw new ToolControlException(new ConditionInfo(ConditionCodes.GuiInvalidOperation, ConditionLocations.KIT_HANDLER, $"No foam s-number for pocketID {kit.Pocket.ID}"));
                        }

                        // Drawer and s-number go into the file location;
                        // ReimportKitsInPocketsFromFile parses them back from the file name to
                        // find the pocket.
                        FileTypesLocator kitExportFileLocation = ServiceJoinFileOps.GetKitExportPocketsFileTypesLocator(kit.Pocket.Drawer, kit.Pocket.FoamFileSNumber.Value);

                        if (!Directory.Exists(kitExportFileLocation.Directory))
                        {
                            Directory.CreateDirectory(kitExportFileLocation.Directory);
                        }

                        // The list holds only the kit's children, and the kit's own id is passed
                        // as the parent of the exported rows.
                        ToolExporter.ExportToCsv(kitExportFileLocation.FullPath, childDisplayList, kit.Tool.ID);
                    }
                }
            }
            else
            {
                Log.Write($"No kits in pockets to export");
            }


            if (kitsWithoutPockets.Count > 0)
            {
                Log.Write($"Exporting {kitsWithoutPockets.Count} kits without pockets");

                // All pocketless kits share one file, so the list is written once, after the loop.
                FileTypesLocator kitExportFileLocation = ServiceJoinFileOps.GetKitExportNoPocketsFileTypesLocator();
                List<AbstractToolDisplay> kitDisplayList = new List<AbstractToolDisplay>();

                foreach (var kit in kitsWithoutPockets)
                {
                    // Here the kit itself is a row, ahead of its children, and ExportToCsv is
                    // given no parent id.
                    kitDisplayList.Add(ToolDisplayFactory.CreateToolDisplay(kit, cache));
                    AddKitChildrenToList(kitDisplayList, kit.Tool.ID);
                }

                if (!Directory.Exists(kitExportFileLocation.Directory))
                {
                    Directory.CreateDirectory(kitExportFileLocation.Directory);
                }

                ToolExporter.ExportToCsv(kitExportFileLocation.FullPath, kitDisplayList, null);
            }
            else
            {
                Log.Write($"No pocketless kits to export");
            }

            if (deactivatePostExport)
            {
                // Covers every tool that has a parent plus each top-level pocketless kit; pocketed
                // kits themselves are not in this list.
                var kitsAndChildren = childTools.Concat(kitsWithoutPockets).ToList();
                // The flag is set on the loaded objects, which are then sent to ToolUpdater as
                // updates, logged for the given employee with a UTC timestamp.
                kitsAndChildren.ForEach(c => c.Tool.Deactivated = true);
                List<WcfToolUpdate> deactivatedTools = kitsAndChildren.Select(c => new WcfToolUpdate()
                {
                    Tool = c.Tool,
                    ToolID = c.Tool.ID
                }).ToList();
                // Skips the updater when nothing matched.
                if (deactivatedTools.Count > 0)
                {
                    new Database.UpdateManagers.ToolUpdater(deactivatedTools, udfCache, false).ManageUpdate(new LogInfo(dbConnection, employeeId, DateTime.UtcNow));
                }
            }
            else
            {
                Log.Write(Log.Type.Debug, "Not deleting tools after export, you must be testing something");
            }
        }

        /// <summary>
        /// Does nothing when the file is absent. The importer gets the joining location and the
        /// facade with no parent tool or home location, matching the export, which passed no parent
        /// id.
        /// </summary>
        public void ReimportNoPocketsKitsFromFile(FileTypesLocator noPocketImport)
        {
            if (File.Exists(noPocketImport.FullPath))
            {
                Log.Write("Importing no pockets spreadsheet " + noPocketImport.FileName);


                new ToolImporterSilent(
                    mJoinServiceInfo.JoiningLocationId,
                    mFacadeInfo,
                    null,
                    null,
                    null,
                    noPocketImport.FullPath).StartImportProcessWithoutPermissionCheck();

                // With the file gone, a second call finds nothing and returns.
                File.Delete(noPocketImport.FullPath);
            }
        }

        /// <summary>
        /// Only the directory of the locator is used; every file in it that matches kitDataDS*.csv
        /// is imported in turn.
        /// </summary>
        public void ReimportKitsInPocketsFromFile(FileTypesLocator noPocketImport, System.Data.Common.DbConnection dbConnection)
        {
            if (Directory.Exists(noPocketImport.Directory))
            {
                string[] fileList = Directory.GetFiles(noPocketImport.Directory, "kitDataDS*.csv");

                WcfPocketGetter pocketGetter = new WcfPocketGetter(dbConnection);
                WcfToolGetter toolGetter = new WcfToolGetter(dbConnection);

                foreach (var item in fileList)
                {
                    string pocketsFileName = Path.GetFileNameWithoutExtension(item);
                    Log.Write("Importing pockets spreadsheet " + pocketsFileName);

                    (int drawer, int sNumber) = ServiceJoinFileOps.ExtractInfoFromKitExportPocketsFileName(pocketsFileName);
                    // The pocket is found from the drawer and s-number in the file name. The tool
                    // in that pocket is treated as the kit's top-level tool, and its id and home
                    // location become the parent and home location for the import.
                    var pocket = pocketGetter.GetByDrawerAndSNumber(drawer, sNumber);
                    if(pocket != null)
                    {
                        var kitTopLevelTool = toolGetter.GetByPocketId(pocket.ID);

                        new ToolImporterSilent(
                            mJoinServiceInfo.JoiningLocationId,
                            mFacadeInfo,
                            kitTopLevelTool.ID,
                            null,
                            kitTopLevelTool.HomeLocationID,
                            item).StartImportProcessWithoutPermissionCheck();
                    }
                    else
                    {
                        // we can't find the pocket?? shouldn't happen
                        Log.Write(Log.Type.Debug, $"No matching pocket for drawer {drawer} snumber {sNumber}, skipping kit import");
                    }                   

                    // Runs whether or not a pocket matched, so a file with no matching pocket is
                    // dropped, not retried.
                    File.Delete(item);
                }
            }
        }

        // Creates a DisplayManagerInfo facade around the actual DisplayManagerInfo, which
        // allows overriding the EventLogInfo (device/parent fields), current location, and current employee without re-creating the wrapped DisplayManagerInfo
        class JoinServiceDisplayManagerFacade : IDisplayManagerInfo
        {
            readonly IDisplayManagerInfo mInfoBase;
            readonly IAdminClientService mServiceInterface;
            readonly IFileStreamService mStreamInterface;

            /// <summary>
            /// These three are built once in the constructor and replace the wrapped info's values.
            /// </summary>
            readonly EventLogInfo mEventLogInfoOverride;
            readonly WcfLocation mLocationOverride;
            readonly WcfEmployee mCurrentEmployeeOverride;
            string mStreamToken;

            public JoinServiceDisplayManagerFacade(IDisplayManagerInfo infoBase, int deviceLocationIdOverride, int employeeIdOverride, IAdminClientService serviceInterface, IFileStreamService streamInterface)
            {
                mInfoBase = infoBase;
                mServiceInterface = serviceInterface;
                mStreamInterface = streamInterface;

                // The parent location id is fixed at 1, whatever the wrapped info holds.
                mEventLogInfoOverride = new EventLogInfo() { DeviceLocationId = deviceLocationIdOverride, DeviceParentLocationId = 1 };
                // Keeps the location type of the wrapped info but swaps in the joining location's
                // id.
                mLocationOverride = new WcfLocation(mInfoBase.CurrentLocation.LocationType) { Id = deviceLocationIdOverride };
                // Only Id is set; every other employee field keeps its default.
                mCurrentEmployeeOverride = new WcfEmployee() { Id = employeeIdOverride };
            }

            // override
            public EventLogInfo EventInfo { get { return mEventLogInfoOverride; } }
            /// <summary>
            /// The service and stream interfaces come from UpdateInfo, not from the wrapped info.
            /// </summary>
            public IAdminClientService ServiceInterface { get { return mServiceInterface; } }
            public IFileStreamService StreamInterface { get { return mStreamInterface; } }
            /// <summary>
            /// Unlike the other overrides, the token passes through in both directions, so a value
            /// set here shows up on the wrapped info.
            /// </summary>
            public string StreamToken { get { return mInfoBase.StreamToken; } set { mInfoBase.StreamToken = value; } }
            public WcfLocation CurrentLocation { get { return mLocationOverride; } }
            public WcfEmployee CurrentEmployee { get { return mCurrentEmployeeOverride; } }

            // base implementation
            public Common.EventAggregator.IEventAggregator EventManager { get { return this.mInfoBase.EventManager; } }
            public IErrorHandlerFactory ErrorHandlerFactory { get { return mInfoBase.ErrorHandlerFactory; } }
            public ICommandFactory CommandFactory { get { return mInfoBase.CommandFactory; } }
            public ToolControlSystem.IObservableCollectionFactory ObservableCollectionFactory { get { return mInfoBase.ObservableCollectionFactory; } }
            public System.Data.Common.DbConnectionStringBuilder DbConnectionString { get { return mInfoBase.DbConnectionString; } }
            public WcfServiceInfo ServiceInfo { get { return mInfoBase.ServiceInfo; } }
            public ToolControlSystem.Enums.Languages SelectedLanguage { get { return mInfoBase.SelectedLanguage; } }

            public GuiTypes GuiType { get { return mInfoBase.GuiType; } }
            public ApplicationTypes ApplicationType { get { return mInfoBase.ApplicationType; } }
            
            public bool IsEmployeeLoggedIn { get { return mInfoBase.IsEmployeeLoggedIn; } }
            public IAbstractIdCard<WcfEmployee> CurrentEmployeeIdCardVM { get { return mInfoBase.CurrentEmployeeIdCardVM; } }
            public List<GuiShared.Printers.PrinterConfig> Printers { get { return mInfoBase.Printers; } }
            public ToolControlGUI.Shared.CustomizationManager CustomizationOptions { get { return mInfoBase.CustomizationOptions; } }
            public string SystemIdentifier { get { return mInfoBase.SystemIdentifier; } }
            public UserDefinedFieldCacheManager UserDefinedFieldCache { get { return mInfoBase.UserDefinedFieldCache; } }
            public GuiShared.ServiceInterface.ServiceOperationWrapper ServiceWrapper { get { return mInfoBase.ServiceWrapper; } }

            /// <summary>
            /// Overlay state is taken from the wrapped info.
            /// </summary>
            public bool IsOverlayShowing(AbstractOverlayBaseVM ignoredOverlay = null)
            {
                return mInfoBase.IsOverlayShowing(ignoredOverlay);
            }

            public GuiShared.Device.Hardware.EmbeddedDisplay.IEmbeddedDisplayManager EmbeddedDisplay { get { return mInfoBase.EmbeddedDisplay; } }

            public bool CanDisplayQrCodes { get { return mInfoBase.CanDisplayQrCodes; } }

            public object GetResource(string resourceName)
            {
                return mInfoBase.GetResource(resourceName);
            }
        }
    }
}
