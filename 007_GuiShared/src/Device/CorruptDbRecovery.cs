/*
 * Offers two ways out when the device database is corrupted, as a dialog with one button per
 * option. Restoring from the service backup moves the corrupt database file aside and writes the
 * active flag to the device recovery info file, and both steps finish before the window
 * reinitialize event is published. Exiting flushes the log and publishes an ErrorRecovery shutdown
 * request.
 */
using System;
using Common;
using System.Collections.Generic;
using System.IO;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device
{
	public class CorruptDbRecovery
	{
		private readonly IDeviceInfoBase mDeviceInfo;

		public CorruptDbRecovery(IDeviceInfoBase deviceInfo)
		{
			mDeviceInfo = deviceInfo;
		}

		public void PromptUserForOptions(ConditionInfo initError)
		{
			// Each selector pairs a button label with the action it runs; the restore label also
			// notes that admin credentials are needed.
			var list = new List<ScreenObjectSelectorDisplay>
			{
				new ScreenObjectSelectorDisplay(GUIStrings.RestoreFromServiceBackup + " (" + GUIStrings.AdminCredentialsRequired + ")", () => RestoreDbFromServiceBackup(), mDeviceInfo),
				new ScreenObjectSelectorDisplay(GUIStrings.DeviceRecoveryScreen, () => ExitToDeviceRecoveryScreen(), mDeviceInfo)
			};

			var msgWindow = new DialogMultiButtonVM(mDeviceInfo,
				GUIStrings.Error + ": " + initError.ShortDisplay + "\n" +
				GUIStrings.DeviceDatabaseCorrupted + "\n" + GUIStrings.SelectOptionPrompt, list);
			msgWindow.Launch();
		}

		private void ExitToDeviceRecoveryScreen()
		{
			Log.Write(Log.Type.Warning, "Closing application");
			// The flush comes before the shutdown request, so the warning above is written out
			// before the application starts closing.
			Log.Flush();
			mDeviceInfo.EventManager.GetEvent<Events.ShutdownRequestEvent>().Publish(new ShutdownRequestInfo(ShutdownTypes.ErrorRecovery, "Corrupt Db Recovery", false, null));
		}

		private void RestoreDbFromServiceBackup()
		{
			Log.Write("User input");
			RenameCorruptDbFile();
			MarkDeviceRecoveryAsActive();
			mDeviceInfo.EventManager.GetEvent<Events.WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
		}

		private void RenameCorruptDbFile()
		{
			FileTypesLocator locator = new FileTypesLocator(new ToolControlSystem.Wcf.WcfFileTransferRequest { Type = FileTypes.DatabaseFile, FileName = "Device" });
			if (File.Exists(locator.FullPath))
			{
				// The UTC timestamp in yyyyMMdd_HHmmss form plus .BAK is appended straight after
				// locator.FileName, with no separator, so two restores within the same second
				// produce the same name.
				string fileName = locator.FileName + string.Format("{0:yyyyMMdd_HHmmss}.BAK", DateTime.UtcNow);
				Log.Write(Log.Type.Error, "Renaming corrupted db file: " + fileName);
				string target = Path.Combine(locator.Directory, fileName);
				// On a name clash, the corrupt file is deleted instead of moved, so the existing
				// backup is kept and no new one is made.
				if(File.Exists(target))
				{
					Log.Write(Log.Type.Error, "Target rename file already exists, skipping backup: " + target);
					File.Delete(locator.FullPath);
					return;
				}
				Log.Write("Renaming corrupted db file to " + target);
				File.Move(locator.FullPath, target);
			}
			else
			{
				Log.Write("No db file exists to backup, skipping...");
			}
		}

		private void MarkDeviceRecoveryAsActive()
		{
			var info = DeviceRecoveryInfo.GetFromFile();
			// When the file is missing, a default info object is created so the active flag is
			// still saved.
			if(info == null)
			{
				Log.Write(Log.Type.Error, "Expected device recovery info file to exist, making default");
				info = new DeviceRecoveryInfo();
			}
			info.DeviceRecoveryIsActive = true;
			info.WriteToFile();
		}
	}
}
