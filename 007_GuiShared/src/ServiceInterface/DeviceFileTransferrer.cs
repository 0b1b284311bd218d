/*
 * Moves device files between the local disk and a remote streaming service, with the direction set
 * by the request's DownloadFromService flag. The public entry validates the request and then
 * dispatches on its file type. Downloads pull a stream and write it to the path that
 * FileTypesLocator resolves. Uploads either open the local file or zip it, and hand a stream
 * factory to the service push. Log, database and event-log uploads are re-tagged as their Uploaded
 * types before sending, and both service calls are wrapped so that faults surface as
 * ToolControlException.
 */
using Common;
using Common.EventAggregator;
using System;
using System.IO;
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// Keeps no state of its own between calls; each call works from its arguments, the file system
    /// and the service channel.
    /// </summary>
    public static class DeviceFileTransferrer
    {
        /// <summary>
        /// Both branches either throw or return null, so callers get null for every supported type;
        /// localFileServerPath is passed on to the upload branch only.
        /// </summary>
        public static Action<IEventAggregator> PerformFileTransferRequest(WcfFileTransferRequest request,
                                                                          IStreamingInfo streamInfo,
                                                                          string localFileServerPath = null)
        {
            request.Validate(); // This will throw an error if the input is not valid

            // The same FileTypes value can be accepted in one direction and rejected in the other.
            // For example, DeviceKey downloads but throws NotSupportedException on upload.
            if (request.DownloadFromService)
                return DownloadFromService(request, streamInfo);
            return SendToService(request, streamInfo, localFileServerPath);
        }

        private static Action<IEventAggregator> DownloadFromService(WcfFileTransferRequest request,
                                                               IStreamingInfo streamInfo)
        {
            // Only the listed configuration and drawer types can be written to the device. The log
            // and database kinds throw NotSupportedException, and any other value throws
            // NotImplementedException.
            switch (request.Type)
            {
                case FileTypes.DeviceKey:
                case FileTypes.BadgeScannerConfig:
                case FileTypes.DeviceParameters:
                case FileTypes.CameraCalibrationData:
                case FileTypes.LockerHubPreferences:
                case FileTypes.FoamFile:
                case FileTypes.FoamFileAligned:
                case FileTypes.FoamFileNew:
                case FileTypes.TrainedDrawerImage:
                case FileTypes.DrawerData:
                    // No default is restored because the target of a download may not exist yet. The same
                    // flag is used on uploads, so a missing source file only shows up when it is
                    // opened.
                    string destinationPath = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false).FullPath;
                    // PullFromService replaces any existing file at the destination.
                    PullFromService(request, streamInfo, destinationPath);
                    return null;
                case FileTypes.Log:
                case FileTypes.WindowsEventsLog:
                case FileTypes.DatabaseFile:
                case FileTypes.DeviceConfigLog:
                case FileTypes.UploadedDeviceLog:
                case FileTypes.UploadedDeviceDb:
                case FileTypes.UploadedWindowsEventLog:
                case FileTypes.UploadedDeviceConfigLog:
                    throw new NotSupportedException(string.Format("Type {0} not supported for download from service to device", request.Type));
                default:
                    throw new NotImplementedException(string.Format("Type {0} not implemented", request.Type));
            }
        }

        private static Action<IEventAggregator> SendToService(WcfFileTransferRequest request,
                                                              IStreamingInfo streamInfo,
                                                              string localFileServerPath = null)
        {
            // Configuration and drawer files are streamed as they are. Logs, the database and
            // event logs are zipped and sent under a new request whose Type is the matching
            // Uploaded value.
            switch (request.Type)
            {
                case FileTypes.DeviceParameters:
                case FileTypes.CameraCalibrationData:
                case FileTypes.LockerHubPreferences:
                case FileTypes.FoamFile:
                case FileTypes.FoamFileAligned:
                case FileTypes.FoamFileNew:
                case FileTypes.TrainedDrawerImage:
                case FileTypes.DrawerData:
                    // The request is forwarded unchanged, so the service receives the type and
                    // file name the caller gave.
                    SendUnzippedToStreamService(request, streamInfo);
                    return null;
                case FileTypes.Log:
                    FileTypesLocator locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
                    // A new request is built rather than changing the caller's, and it copies the
                    // caller's FileName. This overload passes no entry name for the zip, unlike
                    // the database and config-log cases.
                    SendZippedToStreamService(new WcfFileTransferRequest
                    {
                        Type = FileTypes.UploadedDeviceLog,
                        TypeIndex = request.TypeIndex,
                        SerialNumber = request.SerialNumber,
                        StartTime = request.StartTime,
                        EndTime = request.EndTime,
                        FileName = request.FileName
                    }, locator.FullPath, streamInfo);
                    return null;
                case FileTypes.DatabaseFile:
                    locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
                    // Both FileName and the entry name inside the zip come from the serial number:
                    // serial ABC123 gives ABC123.db, whatever the local file is called.
                    SendZippedToStreamService(new WcfFileTransferRequest
                    {
                        Type = FileTypes.UploadedDeviceDb,
                        TypeIndex = request.TypeIndex,
                        SerialNumber = request.SerialNumber,
                        StartTime = request.StartTime,
                        EndTime = request.EndTime,
                        FileName = request.SerialNumber + ".db"
                    }, locator.FullPath, request.SerialNumber + ".db", streamInfo);
                    return null;
                case FileTypes.DeviceConfigLog:
                    locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
                    // The suffix is appended with no separator, so serial ABC123 gives
                    // ABC123DeviceConfig.log for both the request and the zip entry.
                    SendZippedToStreamService(new WcfFileTransferRequest
                    {
                        Type = FileTypes.UploadedDeviceConfigLog,
                        TypeIndex = request.TypeIndex,
                        SerialNumber = request.SerialNumber,
                        StartTime = request.StartTime,
                        EndTime = request.EndTime,
                        FileName = request.SerialNumber + "DeviceConfig.log"
                    }, locator.FullPath, request.SerialNumber + "DeviceConfig.log", streamInfo);
                    return null;
                case FileTypes.WindowsEventsLog:
                    // TypeIndex is cast to the event log kind here and is also copied into the
                    // outgoing request. A failed export is logged and swallowed, so the upload
                    // still sends whatever file already sits at the located path.
                    try
                    {
                        WindowsEventLogExport.BackupSingleWindowsEventLog(request.SerialNumber, (WindowsEventLogTypes)request.TypeIndex);
                    }
                    catch (Exception ex) { Log.Write(Log.Type.Error, string.Format("Failed to backup windows event logs\n{0}", ex)); }
                    locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
                    SendZippedToStreamService(new WcfFileTransferRequest
                    {
                        Type = FileTypes.UploadedWindowsEventLog,
                        TypeIndex = request.TypeIndex,
                        SerialNumber = request.SerialNumber,
                        StartTime = request.StartTime,
                        EndTime = request.EndTime,
                        FileName = request.FileName
                    }, locator.FullPath, streamInfo);
                    return null;
                case FileTypes.DeviceKey:
                case FileTypes.BadgeScannerConfig:
                case FileTypes.UploadedDeviceLog:
                case FileTypes.UploadedDeviceDb:
                case FileTypes.UploadedWindowsEventLog:
                case FileTypes.UploadedDeviceConfigLog:
                    throw new NotSupportedException(string.Format("Type {0} not supported for sending to service from device", request.Type));
                default:
                    throw new NotImplementedException(string.Format("Type {0} not implemented", request.Type));
            }

        }

        private static void PullFromService(WcfFileTransferRequest request,
                                           IStreamingInfo streamInfo, 
                                           string destinationPath)
        {
            // This check runs before any directory is created, so a missing channel leaves the
            // disk untouched.
            if (streamInfo == null)
                throw new ToolControlException(new ConditionInfo(ConditionCodes.CID_JobAlreadyStarted, ConditionLocations.CL_DeviceRelated, null), null);

            // Create dir if it doesn't exist
            string destDirectory = Path.GetDirectoryName(destinationPath);
            // CreateDirectory also builds any missing parent folders.
            if (!Directory.Exists(destDirectory))
                Directory.CreateDirectory(destDirectory);
            // Pull stream from service
            var stream = ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => { return streamInfo.PullFileFromService(request); });
            // A null stream is only logged, not thrown, so the download returns normally and any
            // earlier file at the destination is kept.
            if (stream != null)
            using (stream)
            {
                // Clearing attributes resets a read-only flag, which would otherwise make opening
                // the file for writing fail.
                if (File.Exists(destinationPath))
                    File.SetAttributes(destinationPath, FileAttributes.Normal);
                // FileMode.Create truncates an existing file, so the downloaded content fully
                // replaces the old bytes.
                using (FileStream fs = new FileStream(destinationPath, FileMode.Create))
                {
                    stream.CopyTo(fs);
                }
            }
            else
                Log.Write(Log.Type.Error, "Failed to download stream from service");
        }

        /// <summary>
        /// Creates destDirectory if it is absent, then copies the source byte for byte over any
        /// existing destFullPath. The source is opened with FileShare.Read, so the open fails if
        /// another handle already has the file open for writing.
        /// </summary>
        private static void SendFileToLocalFileServer(string sourceFullPath, string destFullPath, string destDirectory)
        {
            if (!Directory.Exists(destDirectory))
                Directory.CreateDirectory(destDirectory);
            using(FileStream sw = new FileStream(destFullPath, FileMode.Create))
            using (FileStream fs = File.Open(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                fs.CopyTo(sw);
            }
        }

        /// <summary>
        /// The path is resolved without restoring a default, so a missing file fails only when the
        /// push invokes the stream factory.
        /// </summary>
        private static void SendUnzippedToStreamService(WcfFileTransferRequest request, IStreamingInfo streamInfo)
        {
            FileTypesLocator locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
            SendUnzippedToStreamService(request, locator.FullPath, streamInfo);
        }

        private static void SendUnzippedToStreamService(WcfFileTransferRequest request, string sourceFullPath, IStreamingInfo streamInfo)
        {
            SendToStreamService(request, streamInfo, () =>
            {
                // FileShare.ReadWrite lets the file be read while another writer still holds it
                // open. The file is not opened here; it is opened only when PushFileToService
                // calls the factory.
                return File.Open(sourceFullPath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            });
        }

        /// <summary>
        /// Resolves the path the same way as the unzipped variant, but the file is zipped before
        /// sending.
        /// </summary>
        private static void SendZippedToStreamService(WcfFileTransferRequest request, IStreamingInfo streamInfo)
        {
            FileTypesLocator locator = new FileTypesLocator(request, null, restoreFromDefaultIfDoesNotExist: false);
            SendZippedToStreamService(request, locator.FullPath, streamInfo);
        }

        private static void SendZippedToStreamService(WcfFileTransferRequest request, string sourceFullPath, IStreamingInfo streamInfo)
        {
            SendToStreamService(request, streamInfo, () =>
            {
                // Zips the single file into a stream, and ZipFilesIntoStream chooses the entry
                // name.
                return StreamSaving.ZipFilesIntoStream(new string[] { sourceFullPath });
            });
        }
        private static void SendZippedToStreamService(WcfFileTransferRequest request, string sourceFullPath, string zipPathName, IStreamingInfo streamInfo)
        {
            SendToStreamService(request, streamInfo, () =>
            {
                // Pairs the source path with an explicit entry name, so the zip entry is named
                // zipPathName regardless of the local file's name.
                return StreamSaving.ZipFilesIntoStream(new List<(string FullPath, string PathNameInZip)> { (sourceFullPath, zipPathName) });
            });
        }

        private static void SendToStreamService(WcfFileTransferRequest request, IStreamingInfo streamInfo, Func<Stream> getStream)
        {
            // Rejects a null channel before the factory could be called, so no file is opened or
            // zipped.
            if (streamInfo == null)
                throw new ToolControlException(new ConditionInfo(ConditionCodes.CID_JobAlreadyStarted, ConditionLocations.CL_DeviceRelated, null), null);
            // The wrapper turns service faults raised during the push into ToolControlException,
            // which is what callers see.
            ServiceOperationWrapper.FaultExceptionToToolControlWrapper(() => { streamInfo.PushFileToService(request, getStream); });
        }

    }
}
