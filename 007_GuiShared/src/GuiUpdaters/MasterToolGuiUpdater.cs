/*
 * Saves master tool changes locally through MasterToolUpdater or through the service, optionally
 * uploading one new image, and announces tool and maintenance changes. GetUpdater caches the
 * updater it builds so FireEvents can include the tool ids it affected. Validate rejects an image
 * unless the batch holds exactly one update, because the image is tied to UpdateList[0]. On the
 * service path the image goes before the save for an existing tool and after it for a new one.
 */
using Common.EventAggregator;
using Database.ChangeLogging;
using Database.UpdateManagers;
using static GuiShared.Events;
using GuiShared.FileManagement;
using System.Collections.Generic;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using ToolControlSystem.Enums;

namespace GuiShared.GuiUpdaters
{
    public class MasterToolGuiUpdater : AbstractGuiUpdater
    {
        private readonly string mNewImageFilePath;
        private readonly int? mDeviceDbLocationId;
        private readonly IUserDefinedFieldCacheProvider mUdfCache;

        /// <summary>
        /// This stays null until GetUpdater runs; in that case FireEvents publishes null for the
        /// affected ids.
        /// </summary>
        private MasterToolUpdater mCachedUpdater;

        public List<WcfMasterToolUpdate> UpdateList { get; private set; }

        public override ConditionLocations ConditionLocation { get; } = ConditionLocations.MasterToolUpdaterBase;

        public MasterToolGuiUpdater(List<WcfMasterToolUpdate> updateList, int? deviceDbLocationId, IUserDefinedFieldCacheProvider udfCache, string newImageFilePath = null)
        {
            UpdateList = updateList;
            mDeviceDbLocationId = deviceDbLocationId;
            mNewImageFilePath = newImageFilePath;
            mUdfCache = udfCache;
        }

        protected override IDbUpdateManager GetUpdater()
        {
            mCachedUpdater = new MasterToolUpdater(UpdateList, mDeviceDbLocationId, mUdfCache, false);
            return mCachedUpdater;
        }

        protected override void FireEvents(IEventAggregator eventAggregator)
        {
            // The tuple pairs the ids of every update with the ids the local updater affected.
            eventAggregator.GetEvent<MasterToolUpdateEvent>().Publish((UpdateList.Select(u => u.Id).ToList(), mCachedUpdater?.AffectedToolIds));
            // Only updates that carry MasterMaintenances are announced here. For example, with
            // three updates of which one has them, one id is published.
            eventAggregator.GetEvent<MasterMaintenanceUpdateEvent>().Publish(UpdateList.Where(u => u.MasterMaintenances != null).Select(u => u.Id).ToList());
        }

        protected override void InternalUpdateToService(IDisplayManagerBase info)
        {
            // A null or empty list sends nothing and uploads no image.
            if (UpdateList == null || UpdateList.Count == 0)
            {
                return;
            }
            // An Id of -1 on the first update marks a new tool. It is checked before the list is
            // replaced by the service reply.
            bool isNewTool = UpdateList[0].Id == -1;
            if (!isNewTool && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info).Push();   //Update the image first so we can delete it before uploading
            }
            UpdateList = info.ServiceInterface.MasterToolsUpdate(UpdateList);
            if (isNewTool && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                // For a new tool, the image is pushed against the first item of the returned list,
                // inside ErrorHandlerFactory under its own condition location.
                info.ErrorHandlerFactory.Invoke(() =>
                {
                    new ImagePusher(UpdateList[0].MasterTool, mNewImageFilePath, info).Push();
                }, ConditionLocations.MasterToolNewImageUpload, HandlerType.DisplayOverlay);
            }
        }

        public override List<ValidationError> Validate(LogInfo logInfo)
        {
            List<ValidationError> errors = base.Validate(logInfo);
            // Example: two updates with an image path add one InvalidData error, while one update,
            // or no image path, adds none. Errors from the base validation are kept.
            if (UpdateList.Count != 1 && !string.IsNullOrWhiteSpace(mNewImageFilePath))
            {
                errors.Add(new ValidationError(-1, ValidationErrorTypes.InvalidData, FieldTypes.WholeObject, null, "Update count must be 1 if updating image"));
            }
            return errors;
        }
    }
}
