/*
 * Builds locators for kit export files kept in the ServiceJoin folder, and parses drawer and
 * pocket numbers back out of pocket export names. Pocket exports follow the pattern
 * "kitDataDS_drawer_pocket.csv"; the export without pockets has a fixed name.
 */
using System;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    public static class ServiceJoinFileOps
    {
        //Large database exports are in a pocket and will contain the pocket number in the name. Those that don't contain the pocket number in the file name will be the drawer database.
        public const string KIT_EXPORT_POCKET_FILENAME_START_STRING = "kitDataDS";
        public const string KIT_EXPORT_POCKET_FILENAME_EXTENSION = "csv";

        /// <summary>
        /// Drawer 2 and pocket 5 give "kitDataDS_2_5.csv" under DeviceData\ServiceJoin of the
        /// target file server path.
        /// </summary>
        public static FileTypesLocator GetKitExportPocketsFileTypesLocator(int drawerNumber, int pocketSNumber)
        {
            var wcfTransferInfo = new WcfFileTransferRequest
            {
                FileName = $"{KIT_EXPORT_POCKET_FILENAME_START_STRING}_{drawerNumber}_{pocketSNumber}.{KIT_EXPORT_POCKET_FILENAME_EXTENSION}",
                Type = FileTypes.ServiceJoinFiles
            };

            return new FileTypesLocator(wcfTransferInfo);
        }

        public static (int drawer, int pocket) ExtractInfoFromKitExportPocketsFileName(string fileName)
        {
            // Splitting into at most four parts on '_' and '.' turns "kitDataDS_2_5.csv" into
            // kitDataDS, 2, 5 and csv, giving (2, 5); "kitNoPocketsExport.csv" fails the checks
            // and throws a file-format condition.
            var splits = fileName.Split(new char[]{'_', '.'}, 4);

            if(splits.Length >= 3 && splits[0] == KIT_EXPORT_POCKET_FILENAME_START_STRING && int.TryParse(splits[1], out var drawer) && int.TryParse(splits[2], out var pocket))
            {
                return (drawer, pocket);
            }
            throw new ToolControlException(new ConditionInfo(ConditionCodes.FileFormatError, ConditionLocations.ExtractInfoFromKitExportPocketsFileName, fileName));
        }

        public static FileTypesLocator GetKitExportNoPocketsFileTypesLocator()
        {
            // This fixed name lacks the pocket prefix, so ExtractInfoFromKitExportPocketsFileName
            // rejects it.
            var wcfTransferInfo =
                new WcfFileTransferRequest {FileName = "kitNoPocketsExport.csv", Type = FileTypes.ServiceJoinFiles};

            return new FileTypesLocator(wcfTransferInfo);
        }
    }
}
