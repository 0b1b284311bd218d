using System;
using System.Diagnostics;
using System.IO;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;

namespace GuiShared
{
    public static class SoftwareUpdater
    {
        /// <summary>
        /// Launch the selected software updater (must be called on main thread)
        /// </summary>
        /// <param name="updateFileType">The file type of the update containing the update to apply</param>
        /// <param name="silentUpdate">If silent update is true the in progress will not show</param>
        public static void Launch(FileTypes updateFileType, bool silentUpdate)
        {
            if (!updateFileType.IsValidSoftwareUpdateType())
            {
                // This is bug - must pass in a valid 'Xml' type.
                throw new ToolControlException(new ConditionInfo(ConditionCodes.Invalid_Update_Type, ConditionLocations.SoftwareUpdater_Launch, updateFileType.ToString()));
            }

            var fileTypesLocator = new FileTypesLocator(new WcfFileTransferRequest() { Type = updateFileType });
            string msiPath = Path.GetFullPath(fileTypesLocator.FullPath);

            if (updateFileType.IsWindowsInstallerSoftwareUpdateType())
            {
                Process updateProcess = new Process();
                updateProcess.StartInfo.FileName = "msiexec";

                // write log to new file
                // always add new log files
                string logFilePath = Path.GetFullPath(new FileTypesLocator(FileTypes.InstallerLog).FullPath);
                if (!silentUpdate)
                {
                    updateProcess.StartInfo.Arguments = @" /i """ + msiPath + @""" /L*V """ + logFilePath + @"""";
                }
                else
                {
                    // Silent mode shows only a progress bar (/passive) and restarts the machine
                    // when finished (/forcerestart).
                    updateProcess.StartInfo.Arguments = @" /i """ + msiPath + @""" /passive /forcerestart /L*V """ + logFilePath + @"""";
                }

                updateProcess.Start();
            }
            else
            {
                // Copy the file so it can be applied during the next start
                File.Copy(msiPath, msiPath + ".PENDING", true);
            }
        }
    }
}
