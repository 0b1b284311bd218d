/*
 * Handles kits when joining a service. It refreshes with join info and both service proxies, and
 * exports kits to a file, deactivating them afterwards only when asked (off by default). It also
 * re-imports kits with and without pockets from files.
 */
using System.Data.Common;
using ToolControlSystem;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public interface IJoinServiceKitHandler
    {
        void UpdateInfo(WcfDeviceJoinServiceInfo joinServiceInfo, IDeviceService deviceService, IFileStreamService streamService);

        void ExportKitsToFile(DbConnection dbConnection, int employeeId, IUserDefinedFieldCacheProvider udfCache, bool deactivatePostExport = false);

        void ReimportNoPocketsKitsFromFile(FileTypesLocator noPocketImport);
        void ReimportKitsInPocketsFromFile(FileTypesLocator noPocketImport, DbConnection dbConnection);
    }
}
