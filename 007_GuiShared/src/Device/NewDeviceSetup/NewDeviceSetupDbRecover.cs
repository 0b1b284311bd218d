/*
 * Runs new-device setup in recovery mode from saved DeviceRecoveryInfo, without prompting the
 * user. StartSetupProcess picks the step from what is already loaded. With no serial number, it
 * feeds in the saved one. With a serial but no service computer name, it joins the service using
 * the stored connection parameters. With both present, it shows the unhandled-case error. Any
 * serial or join failure opens one dialog that either switches recovery mode off and
 * reinitializes, or shuts down. A successful join unlocks the device in memory and in the
 * database, then logs the restore before the base success handling runs.
 */
using System;
using System.Data.Common;
using Common;
using Database;
using Database.Update;
using GuiShared.ServiceInterface;
using GuiShared.ViewModels;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.EventLog.Events;
using ToolControlSystem.EventLog.Events.Device;
using ToolControlSystem.LocalizedText;

namespace GuiShared.Device.NewDeviceSetup
{
	public class NewDeviceSetupDbRecover : AbstractNewDeviceSetupDb
	{
		private DeviceRecoveryInfo mDeviceRecoveryInfo;

		public NewDeviceSetupDbRecover(IDeviceInfoBase info, DeviceRecoveryInfo recoveryInfo, INewDeviceSetupPlatformBuilder platformSpecificBuilder) : base(info, platformSpecificBuilder)
		{
			mDeviceRecoveryInfo = recoveryInfo;
		}

		protected override void PromptUserToStartNewDeviceProcess()
		{
			// Recovery supplies its data itself, so this prompt step throws if it is ever reached.
			throw new NotSupportedException();
		}

		public override void StartSetupProcess()
		{
			if(mInfo.DeviceParameters.SerialNumber == null)
			{
				Log.Write("Device recovery mode is active, restoring with serial number: " + mDeviceRecoveryInfo.DeviceSerialNumber);
				OnSerialNumberEntered(mDeviceRecoveryInfo.DeviceSerialNumber);
			}
			else
			{
				mInfo.PostSerialNumberValidateInitLoad();
				if (mInfo.DeviceParameters.ServiceConnectionParams.ComputerName == null)
				{
					Log.Write("Device recovery mode is active, validating stored service connection info");
					LaunchJoinService(new JoinServiceInfo(mDeviceRecoveryInfo.GetServiceConnectionParameters()));
				}
				else
				{
					ShowUnhandledCaseError();
				}
			}
		}

		private void ShowFailure(string failureDetailsString = null)
		{
			// With details "X", the text reads RecoveryMode: Failed, then X, then a blank line and
			// the prompt; with no details, the X line is left out.
			var msgWindow = new DialogOverlayVM(GUIStrings.RecoveryMode + ": " + GUIStrings.Failed + "\n" + ( string.IsNullOrEmpty(failureDetailsString) ? string.Empty : failureDetailsString + "\n" ) + "\n" + GUIStrings.SelectOptionPrompt,
				mInfo, (x) =>
					{
						if (x)
						{
							Log.Write("User selected to disable recovery mode");
							// The info is read from the file again rather than taken from
							// mDeviceRecoveryInfo, and only the cleared active flag is written
							// back before the reinitialize request.
							var info = DeviceRecoveryInfo.GetFromFile();
							info.DeviceRecoveryIsActive = false;
							info.WriteToFile();
							mInfo.EventManager.GetEvent<Events.WindowReinitializeRequestEvent>().Publish(new Events.ReinitCustomInfo());
						}
						else
						{
							Log.Write("User selected device recovery screen");
							Shutdown("User ended db recovery mode");
						}
					},
				GUIStrings.Exit + ": " + GUIStrings.RecoveryMode + "\n(" + GUIStrings.ManualRecoveryRequired + ")", GUIStrings.Shutdown);
			msgWindow.Launch();
		}

		protected override void OnInvalidSerialNumberProvided(ToolControlValidationException e)
		{
			ShowFailure(GUIStrings.SerialNumber + " " + GUIStrings.Invalid);
		}

		protected override void OnNoSerialNumberProvided()
		{
			ShowFailure(GUIStrings.SerialNumber + ": " + GUIStrings.CannotBeBlank);
		}

		protected override void OnServiceJoinFailure()
		{
			ShowFailure();
		}

		protected override void OnServiceJoinSuccess()
		{
			using (DbConnection dbConnection = DalFactory.GetDbConnection(mInfo.DbConnectionString))
			{
				dbConnection.Open();
				// The in-memory Locked flag and the DeviceIsLocked database parameter are both
				// cleared, so they agree before the restore is logged and the base handler runs.
				mInfo.DeviceParameters.Locked = false;
				new DeviceParametersDb(dbConnection).UpdateSingleParameter(ParameterNamesDevice.DeviceIsLocked, null, null, null, null, false);
			}

			mInfo.SaveEventLogToDatabase(DiagnosticsLogBuilder.CorruptDbRestoredFromBackup(mInfo.EventInfo));
			base.OnServiceJoinSuccess();
		}
	}
}
