using ToolControlSystem.MassEdit;

namespace ToolControlGUI
{
    /// <summary>
    /// One item of a mass edit: the update for one target, with the locations it goes to, or the
    /// reason the change is not allowed for that target.
    /// </summary>
    public class MassEditItem<T> : IMassEditItem
    {
        /// <summary>
        /// A target the change cannot be applied to.
        /// </summary>
        public MassEditItem(ChangeProhibitedReasons errorType)
        {
            IsUnsupportedRequest = true;
            ErrorType = errorType;
        }

        /// <summary>
        /// An update whose home location is also the device location it is sent to.
        /// </summary>
        public MassEditItem(int homeLocationId, T update)
            : this(homeLocationId, homeLocationId, update, false)
        {
        }

        public MassEditItem(int homeLocationId, int deviceLocationId, T update, bool isReadyToSend = false)
        {
            HomeLocationId = homeLocationId;
            DeviceLocationId = deviceLocationId;
            Update = update;
            IsReadyToSend = isReadyToSend;
        }

        /// <summary>
        /// An update that is refused when errorType has a value.
        /// </summary>
        public MassEditItem(T update, ChangeProhibitedReasons? errorType)
        {
            Update = update;
            if (errorType.HasValue)
            {
                IsUnsupportedRequest = true;
                ErrorType = errorType.Value;
            }
        }

        public T Update { get; }

        public int HomeLocationId { get; }

        public int DeviceLocationId { get; }

        public bool IsUnsupportedRequest { get; }

        public ChangeProhibitedReasons ErrorType { get; }

        /// <summary>
        /// The update was already put in sending order.
        /// </summary>
        public bool IsReadyToSend { get; }
    }
}
