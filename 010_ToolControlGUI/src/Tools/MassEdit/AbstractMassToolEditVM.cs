/*
 * Groups mass-edit targets by the device that owns each target's home location, builds one edit
 * item per target, then sends the updates one device at a time while tracking progress and
 * failures. MassEditItemsGetter finds each home location's device ancestor in mLocationTree. When
 * there is no ancestor, a ClearToolStatusHotLinkOption target falls back to the device whose
 * ToolId matches, and any other target gets -1. PromptUserToConfirmOperation must run first,
 * because it sets mTotalDeviceCount, which both the confirmation text and the send loop use.
 * SendUpdateGroupToService fills mFailedDeviceIdList, and ReportFailureExplanation later reads it
 * to name each failing device.
 */
using ToolControlGUI.Shared;
using Database;
using Database.Getters;
using Database.Update;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;
using GuiShared;
using Common;

namespace ToolControlGUI.Tools.MassEdit
{
   public abstract partial class AbstractMassToolEditVM<T_REQUEST> : AbstractMassEditVM<T_REQUEST>
      where T_REQUEST : IMassEditRequest
   {
      protected readonly IDisplayManagerInfo mInfo;
      protected int mCurrentDevice;
      protected readonly int mLocalDeviceId;
      protected List<WcfLocationClosure> mLocationTree;
      protected List<WcfLocation> mLocations;
      protected int mTotalDeviceCount;

      /// <summary>
      /// Holds the failed packages for each device. It is rebuilt on every SendUpdateGroupToService
      /// call and read afterwards by ReportFailureExplanation.
      /// </summary>
      private List<(int deviceId, List<(int packageId, int toolId, ConditionInfo condition)>)> mFailedDeviceIdList;

      protected abstract string UpdateTypeLabel { get; }

      protected abstract void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates);

      protected abstract IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection);

      protected override List<IMassEditItem> MassEditItemsGetter(DbConnection dbConnection)
      {
         var returnValue = new List<IMassEditItem>();
         List<WcfDevice> deviceCache = null;
         // Holds every LocationTypes value whose IsDevice is true; these are the types the
         // ancestor search stops at.
         var deviceTypes = EnumHelpers.ValuesWhereTrue<LocationTypes>(x => x.IsDevice());

         // Because targets are grouped by home location, the tree walk runs once per distinct home
         // location: 50 tools in 3 home locations cost 3 lookups.
         foreach (var homeLocGroup in mEditRequest.EditTargets.GroupBy(et => et.HomeLocationId))
         {
            var deviceLocationId = mLocationTree.GetAncestorForType(homeLocGroup.Key, deviceTypes, mLocations);

            if (deviceLocationId != null)
            {
               returnValue.AddRange(homeLocGroup.Select(hlg => ConstructMassEditItem(hlg, homeLocGroup.Key, (int)deviceLocationId, dbConnection)));
            }
            else
            {    // Some tools may be allocated to tools, must check that here
               // The device list is loaded lazily, at most once per call, and only if some home
               // location has no device ancestor.
               if (deviceCache == null)
               {
                  deviceCache = new WcfDeviceGetter(dbConnection).GetAll();
               }

               foreach (var wcfToolMassEditOption in homeLocGroup)
               {
                  // Reset for each target so that a device found for the previous target is not
                  // carried over to this one.
                  deviceLocationId = null;
                  if (wcfToolMassEditOption is ClearToolStatusHotLinkOption clearToolStatusMassEditTarget)
                  {
                     deviceLocationId = deviceCache.FirstOrDefault(d => d.ToolId == clearToolStatusMassEditTarget.ToolId)?.InventoryLocationId;
                  }
                  // Targets with no resolvable device get -1 and are later grouped together under
                  // that key.
                  returnValue.Add(ConstructMassEditItem(wcfToolMassEditOption, homeLocGroup.Key, deviceLocationId ?? -1, dbConnection));
               }
            }
         }
         return returnValue;
      }

      protected override void PromptUserToConfirmOperation(List<IMassEditItem> updates)
      {
         // Unsupported items are left out of the count. For example, items on devices 4, 4 and 7
         // plus an unsupported item on device 9 give a count of 2.
         mTotalDeviceCount = updates.Where(u => !u.IsUnsupportedRequest).Select(dt => dt.DeviceLocationId).Distinct().Count();
         base.PromptUserToConfirmOperation(updates);
      }

      protected override string GetUserPromptToConfirm(int itemCount)
      {
         return $"{UpdateTypeLabel}: {itemCount} {GUIStrings.Tools} {GUIStrings.ContainedIn} {mTotalDeviceCount} {GUIStrings.Devices}?";
      }

      /// <summary>
      /// Runs just before each device's batch is sent; subclasses can filter or reshape that batch
      /// here.
      /// </summary>
      protected virtual List<IMassEditItem> PreprocessUpdatesToService(int deviceLocationId, List<IMassEditItem> updates)
      {
         return updates;
      }

      protected override bool SendUpdateGroupToService(IEnumerable<IMassEditItem> massUpdates)
      {
         mFailedDeviceIdList = new List<(int deviceId, List<(int packageId, int toolId, ConditionInfo condition)>)>();
         // Sends one batch per device, and the -1 group gathers every target without a device.
         foreach (var deviceIdGroup in massUpdates.GroupBy(datu => datu.DeviceLocationId))
         {
            var updatesToProcess = PreprocessUpdatesToService(deviceIdGroup.Key, deviceIdGroup.ToList());
            // The label shows a 1-based device position, because mCurrentDevice counts the devices
            // already processed.
            var failedPackageList = SendMassUpdatesToService(updatesToProcess,
               updates => SendUpdateToDevice(deviceIdGroup.Key, updates),
               $"{GUIStrings.Devices}:({mCurrentDevice + 1}/{mTotalDeviceCount}) - {GUIStrings.Items}:");

            if (failedPackageList.Any())
            {
               mFailedDeviceIdList.Add((deviceIdGroup.Key, failedPackageList));
            }

            // Advances even after a device fails, so the progress bar still reaches
            // mTotalDeviceCount.
            mCurrentDevice++;
            RefreshProgressBar(mCurrentDevice, mTotalDeviceCount);
         }

         // Reset so that the next run starts counting from the first device again.
         mCurrentDevice = 0;
         // Returns true when at least one device reported failures.
         return mFailedDeviceIdList.Count > 0;
      }

      protected override List<string> ReportFailureExplanation()
      {
         using var conn = DalFactory.GetDbConnection(mInfo.DbConnectionString);
         conn.Open();

         var locationGetter = new WcfLocationGetter(conn);
         // Failures on a device id with no location, such as -1, are labelled with
         // GUIStrings.Service instead of a device name.
         return mFailedDeviceIdList.SelectMany(d => FormatFailureExplanation(d.Item2, GUIStrings.Tools, locationGetter.GetByPrimaryKey(d.deviceId)?.DisplayName ?? GUIStrings.Service)).ToList();
      }
   }
}
