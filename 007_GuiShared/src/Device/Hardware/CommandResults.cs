/*
 * Lists the outcomes a hardware command can report, from Success and Timeout through specific
 * failure and error cases.
 */
namespace GuiShared.Device.Hardware
{
    public enum CommandResults { Success, Timeout, Error, FatalError, LockFailure,
        Canceled, ClosedFail, ClosedNotLocked, FailNoIngageAck, FailedParameterOutofRange, Failure_BadData, Failure_Software,
        Failure_Unknown, HwCommResult_NoAck, IncorrectSystemMode, REGISTERED_INTERFACE_ERROR, ResultsNotReceived, UnexpectedResult, Unknown }
}
