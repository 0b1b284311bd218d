/*
 * Manages the device key file at the path FileTypesLocator gives for FileTypes.DeviceKey. It
 * downloads the file from the service through DeviceFileTransferrer only when no file exists
 * there, and it can delete the file. Failures other than ToolControlException are logged and
 * rethrown as ToolControlException with the Nostromo code and a location specific to each method.
 */
using System;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace GuiShared.ServiceInterface
{
    public class DeviceKeyGetter
    {
        const FileTypes mType = FileTypes.DeviceKey;

        public static void DownloadFromService(ToolControlSystem.Interfaces.IStreamingInfo streamInfo)
        {
            try
            {
                // An existing file is never replaced, so Delete must run first for a new key to be
                // downloaded.
                if (File.Exists(GetFilePath()))
                {
                    Common.Log.Write("Already exists");
                    return;
                }

                Common.Log.Write("Downloading");
                DeviceFileTransferrer.PerformFileTransferRequest(GetRequest(true), streamInfo);
            }
            catch (ToolControlException)
            {
                // Rethrown unchanged so the condition set by the transfer keeps its own code and
                // location.
                throw;
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Nostromo, ConditionLocations.DeviceKeyGetter, null));
            }
        }

        public static void Delete()
        {
            try
            {
                // File.Delete does not throw when the file is absent, so calling this with no key
                // present raises no error.
                File.Delete(GetFilePath());
            }
            catch (Exception e)
            {
                Common.Log.Write(e);
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Nostromo, ConditionLocations.DeviceKeyGetter2, null));
            }
        }

        private static string GetFilePath()
        {
            FileTypesLocator fileLocator = new FileTypesLocator(mType);
            return fileLocator.FullPath;
        }

        private static WcfFileTransferRequest GetRequest(bool downloadFromService = false)
        {
            // downloadFromService defaults to false. DownloadFromService is the one caller here
            // and passes true.
            WcfFileTransferRequest request = new WcfFileTransferRequest
            {
                Type = mType,
                DownloadFromService = downloadFromService
            };
            return request;
        }
    }
}
