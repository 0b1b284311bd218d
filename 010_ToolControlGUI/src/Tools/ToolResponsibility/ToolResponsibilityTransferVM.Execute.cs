using System.Data.Common;
using Database;
using Database.Getters;
using Database.Update;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.ToolResponsibility
{
		public partial class ToolResponsibilityTransferVM
		{
				/// <summary>
				/// Works out the locations of the transfer, then releases the tools from their device
				/// to the parent of the destination device; the request to the destination follows
				/// when every tool confirmed the release. Tools not held by a device are only
				/// requested.
				/// </summary>
				public void Execute()
				{
						WcfLocation destination;
						WcfLocation transferring;
						using (DbConnection connection = DalFactory.GetDbConnection(Info.DbConnectionString))
						{
								connection.Open();
								var locationGetter = new WcfLocationGetter(connection);
								mSourceLocation = locationGetter.GetByPrimaryKey(mSourceLocationId);
								destination = locationGetter.GetByPrimaryKey(mDestinationLocationId);

								mDestinationDeviceId = new LocationTreeDb(connection).GetDeviceAncestorId(mDestinationLocationId);
								transferring = locationGetter.GetByChildLocationId(mDestinationDeviceId);
								mLocalLocationId = new WcfDeviceGetter(connection).GetForCurrentDevice()?.InventoryLocationId;
						}

						mSourceLocationName = mSourceLocation?.DisplayName;
						mDestinationLocationName = destination?.DisplayName;
						mDestinationDeviceParentId = transferring?.Id ?? ToolControlSystem.EventLog.EventLog.ROOT_LOCATION_ID;
						mTransferringLocationName = transferring?.DisplayName;

						if (mSourceLocation != null && mSourceLocation.LocationType.IsDevice())
						{
								ReleaseTools();
						}
						else
						{
								RequestTools();
						}
				}

				/// <summary>
				/// Reported once, like a failure: the caller hears of it first; without a caller
				/// owning the progress, the user is told.
				/// </summary>
				private void LaunchSuccessScreen()
				{
						lock (mFinishedLock)
						{
								if (mFinished)
								{
										return;
								}
								mFinished = true;
						}

						UpdateProgress(GUIStrings.Transfer + ": " + GUIStrings.Success);
						mTransferCompleteCallback?.Invoke(null);

						if (mProgressCallback == null)
						{
								new MessageOverlayVM(GUIStrings.Transfer + ": " + GUIStrings.Success, Info, OnFinished).Launch();
						}
						else
						{
								OnFinished();
						}
				}
		}
}
