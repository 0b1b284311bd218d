namespace GuiShared.ServiceInterface
{
    /// <summary>
    /// A syncer that fills the database of one device location; the subclasses decide which data
    /// sets are pulled down for it.
    /// </summary>
    public abstract class AbstractDeviceDbSyncer : DbSyncer
    {
        protected readonly int mJoiningLocationId;

        protected AbstractDeviceDbSyncer(int joiningLocationId, IDisplayManagerBase info)
            : base(info)
        {
            mJoiningLocationId = joiningLocationId;
        }
    }
}
