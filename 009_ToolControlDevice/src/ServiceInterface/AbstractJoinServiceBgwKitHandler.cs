/*
 * Provides the shared join-service background worker for device types that export and reimport
 * kits. It keeps the device info passed to its constructor and supplies the base worker with a
 * framework service connector, a kit handler built on that device info, and a framework time
 * syncer.
 */
using ToolControlSystem.Wcf;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Enums;
using ToolControlSystem;
using ToolControlSystem.FileTransfer;
using Common;	
using Database.Getters;
using Database.DisplayClasses;
using ToolControlGUI;
using ToolControlGUI.Tools.DisplayClasses;
using ToolControlGUI.Shared.Importers;
using ToolControlGUI.Tools.Importer;
using ToolControlGUI.ServiceInterface;
using GuiShared;
using GuiShared.ServiceInterface;

namespace ToolControlDevice.ServiceInterface
{
	public abstract class AbstractJoinServiceBgwKitHandler : AbstractJoinServiceBGW
	{
		/// <summary>
		/// Kept so CreateKitHandler can give the kit handler the same device info the base class
		/// received.
		/// </summary>
		readonly IDeviceInfo mDeviceInfo;

		protected AbstractJoinServiceBgwKitHandler(IDeviceInfo info, string deviceSerialNumber, JoinServiceInfo joinInfo, bool restartRequired)
			: base(info, deviceSerialNumber, joinInfo, restartRequired)
		{
			mDeviceInfo = info;
		}

		protected override IDeviceServiceConnector CreateServiceConnector()
		{
			return new ServiceConnectorFramework();
		}

        protected override IJoinServiceKitHandler CreateKitHandler()
        {
            return new JoinServiceKitHandler(mDeviceInfo);
        }

        protected override IServiceTimeSyncer CreateTimeSyncer()
        {
            return new TimeSyncerFramework();
        }

    }
}
