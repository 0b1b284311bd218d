/*
 * Mass-edit view models that send tool change updates to a device. The generic abstract base
 * unwraps each item to its WcfToolChangeUpdate and sends the batch through
 * ToolChangeUpdaterFactory. It rejects the location -1 with a validation exception tagged by the
 * subclass's condition location. MassToolChangeUpdateVM builds its request from
 * ToolChangeUpdateMassEditTarget objects. Each target wraps an
 * AbstractToolChangeUpdateMassEditUpdate that supplies the tool id and produces the update to
 * send.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Database;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.MassEdit
{
    public abstract class AbstractMassToolChangeUpdateVM<T_REQUEST> : AbstractMassToolEditVM<T_REQUEST>
        where T_REQUEST : IMassEditRequest
    {
        protected AbstractMassToolChangeUpdateVM(T_REQUEST editRequest, IDisplayManagerInfo info, int localDeviceId) : base(editRequest, info, localDeviceId)
        {
        }

        /// <summary>
        /// Subclasses supply the condition location used to tag the validation exception thrown for
        /// location -1.
        /// </summary>
        protected abstract ConditionLocations SendUpdateConditionLocation { get; }

        protected override void SendUpdateToDevice(int deviceLocationId, List<IMassEditItem> updates)
        {
            // A device location of -1 is never sent to the updater; it raises a validation error
            // naming that id instead.
            if (deviceLocationId != -1)
            {
                // Every item must be a MassEditItem<WcfToolChangeUpdate>; any other item type
                // makes this cast throw InvalidCastException.
                ToolChangeUpdaterFactory.ExecuteUpdater(mInfo, updates.Select(u => ((MassEditItem<WcfToolChangeUpdate>) u).Update).ToList(), deviceLocationId, mLocalDeviceId);
            }
            else
            {
                throw new ToolControlValidationException(SendUpdateConditionLocation, new List<ValidationError>() { new ValidationError(deviceLocationId, ValidationErrorTypes.I_DONT_KNOW, FieldTypes.IMPORTANT_LOCATION_ID, deviceLocationId.ToString(), $"Tools cannot be edited in location {deviceLocationId}.") });
            }
        }
    }

    public class MassToolChangeUpdateVM : AbstractMassToolChangeUpdateVM<BaseMassEditRequest<ToolChangeUpdateMassEditTarget>>
    {
        /// <summary>
        /// localDeviceId defaults to -1 when no device is given and is passed unchanged to the base
        /// class.
        /// </summary>
        public MassToolChangeUpdateVM(List<ToolChangeUpdateMassEditTarget> editTargets, IDisplayManagerInfo info, string updateLabel, int localDeviceId = -1)
            : base(new BaseMassEditRequest<ToolChangeUpdateMassEditTarget>(editTargets), info, localDeviceId)
        {
            UpdateTypeLabel = updateLabel;
        }

        protected override string UpdateTypeLabel { get; }

        protected override ConditionLocations SendUpdateConditionLocation => ConditionLocations.MASS_TOOL_CHANGE_UPDATE_VM_SEND_UPDATE_TO_DEVICE__AFTER_VALIDATION;

        /// <summary>
        /// Only ToolChangeUpdateMassEditTarget targets produce a real update, and
        /// GetToolChangeUpdate is called once per item here. Any other target becomes a prohibited
        /// item with UNKNOWN_TOOL_ID instead of throwing.
        /// </summary>
        protected override IMassEditItem ConstructMassEditItem(BaseObjectTarget target, int homeLocationId, int deviceLocationId, DbConnection dbConnection)
        {
            if (target is ToolChangeUpdateMassEditTarget richTarget)
            {
                return new MassEditItem<WcfToolChangeUpdate>(homeLocationId, deviceLocationId, richTarget.Update.GetToolChangeUpdate(), false);
            }
            else
            {
                return new MassEditItem<WcfToolChangeUpdate>(ChangeProhibitedReasons.UNKNOWN_TOOL_ID);
            }
        }
    }

    public abstract class AbstractToolChangeUpdateMassEditUpdate
    {
        protected AbstractToolChangeUpdateMassEditUpdate() {}

        public abstract int ToolId { get; }

        public abstract WcfToolChangeUpdate GetToolChangeUpdate();
    }

    public class ToolChangeUpdateMassEditTarget : BaseObjectTarget
    {
        /// <summary>
        /// The target's id is the update's ToolId, so update must not be null or the base call
        /// throws.
        /// </summary>
        public ToolChangeUpdateMassEditTarget(AbstractToolChangeUpdateMassEditUpdate update, int homeLocationId) : base(update.ToolId, homeLocationId)
        {
            Update = update;
        }

        public AbstractToolChangeUpdateMassEditUpdate Update { get; }
    }
}
