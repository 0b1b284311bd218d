namespace ToolControlSystem.Enums
{
    public static class PendingUpdateTypesExtensions
    {
        /// <summary>
        /// The status requests a remote device is waiting for (RequestStatusUpdateAll and
        /// RequestStatusUpdateTimeIn).
        /// </summary>
        public static bool IsRemoteRequestType(this PendingUpdateTypes type)
        {
            return type == PendingUpdateTypes.RequestStatusUpdateAll || type == PendingUpdateTypes.RequestStatusUpdateTimeIn;
        }
    }
}
