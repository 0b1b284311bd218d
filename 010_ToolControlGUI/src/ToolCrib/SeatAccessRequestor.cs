namespace ToolControlGUI.ToolCrib
{
    using GuiShared;
    using ToolControlSystem.Enums;

    /// <summary>
    /// Wrapper to handle sending messages to service outside of the session
    /// </summary>
    public static class SeatAccessRequestor
    {
        private static void SendToService(IDisplayManagerInfo info, ConditionLocations conditionLocation, System.Action action)
        {
            // Unlike the direct calls in this class, this path also passes the service operation
            // through the error handler factory for the given condition location.
            info.ErrorHandlerFactory.Get(() => info.ServiceWrapper.TryServiceOp_Exception(conditionLocation, action), conditionLocation).Invoke();
        }

        /// <summary>
        /// Sends a notification to service that attendant login is requested
        /// </summary>
        public static void AttendantLoginRequest(IDisplayManagerInfo info)
        {
            // Called directly through the service wrapper, without the error handler factory used
            // by SendToService.
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.kCouldNotConnectAttendantLoginRequest, () => info.ServiceInterface.SeatAttendantLoginRequest(info.EventInfo.DeviceLocationId));
        }

        /// <summary>
        /// Sends a notification to service that the attendant is logging out
        /// </summary>
        /// <param name="info"></param>
        public static void AttendantComplete(IDisplayManagerInfo info)
        {
            SendToService(info,
                          ConditionLocations.kCouldNotConnectAttendantLoginComplete,
                          () => info.ServiceInterface.SeatAttendantLogoutRequest());
        }

        /// <summary>
        /// Sends a notification to service that session employee login and seat session start are requested
        /// </summary>
        /// <param name="info"></param>
        public static void SeatSessionStart(IDisplayManagerInfo info, int sessionEmployeeId)
        {
            // The work location, its parent, the generic location and the work order all come from
            // the current event info when the call is made.
            info.ServiceWrapper.TryServiceOp_Exception(ConditionLocations.kCouldNotConnectSeatStartRequest,
                                                       () => info.ServiceInterface.SeatSessionStartRequest(sessionEmployeeId,info.EventInfo.WorkLocation,info.EventInfo.WorkLocationParentId, info.EventInfo.LocationGeneric, info.EventInfo.WorkOrder));
        }

        /// <summary>
        /// Sends a notification to service that seat session is being closed
        /// </summary>
        /// <param name="info"></param>
        /// <param name="sigString"></param>
        public static void SeatSessionComplete(IDisplayManagerInfo info, string sigString)
        {
            // The signature string from the session's commit result is forwarded unchanged to the
            // service.
            SendToService(info,
                          ConditionLocations.kCouldNotConnectSeatEndRequest,
                          () => info.ServiceInterface.SeatSessionCompleteRequest(sigString));
        }
    }
}
