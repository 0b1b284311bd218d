/*
 * Classifies device parameter names, either as values to carry in a backup or as printer settings.
 * Both methods list the members one by one, and any member they do not list throws
 * NotImplementedException. A new ParameterNamesDevice member must therefore be added to both
 * switches. The two methods do not depend on each other.
 */
using System;

namespace ToolControlSystem.Enums
{
    public static class ParameterNamesDeviceExtensionMethods
    {
        /// <summary>
        /// True for operator-tunable settings such as delays, RFID, camera and printer choices.
        /// False for identity, connection, token, timestamp and runtime-state values, for example
        /// SerialNumber, MacAddresses and ResumeJoinServiceToken.
        /// </summary>
        public static bool IsBackedUp(this ParameterNamesDevice parameter)
        {
            switch (parameter)
            {
                case ParameterNamesDevice.LockDelayCount:
                case ParameterNamesDevice.UnlockDelayCount:
                case ParameterNamesDevice.RfidDiagnosticTag:
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                case ParameterNamesDevice.RfidReaderConfig:
                case ParameterNamesDevice.CameraRgbLock:
                case ParameterNamesDevice.SecurityCamerasEnabled:
                case ParameterNamesDevice.HasLockerHub:
                case ParameterNamesDevice.ForceWindowsPiNetworkSetup:
                    {
                        return true;
                    }

                case ParameterNamesDevice.DeviceIsLocked:
                case ParameterNamesDevice.ProperShutdown:
                case ParameterNamesDevice.ServiceConnection:
                case ParameterNamesDevice.HttpsServicePathOverride:
                case ParameterNamesDevice.HttpsStreamingPathOverride:
                case ParameterNamesDevice.RechargeableHardwareConfig:
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.FileSyncTimeStamp:
                case ParameterNamesDevice.HardwareConfig:
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                case ParameterNamesDevice.LastEmployeeAccessName:
                case ParameterNamesDevice.ResumeJoinServiceToken:
                case ParameterNamesDevice.ResumeJoinServiceToken2:
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                case ParameterNamesDevice.DTS:
                case ParameterNamesDevice.MacAddresses:
                {
                    return false;
                }
            }

            // No message is given, so a missing member shows up only in the stack trace.
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only PrinterLabel and PrinterReceipt are printer parameters. Both also return true from
        /// IsBackedUp.
        /// </summary>
        public static bool IsPrinter(this ParameterNamesDevice parameter)
        {
            switch (parameter)
            {
                case ParameterNamesDevice.PrinterLabel:
                case ParameterNamesDevice.PrinterReceipt:
                {
                    return true;
                }

                case ParameterNamesDevice.DeviceIsLocked:
                case ParameterNamesDevice.ProperShutdown:
                case ParameterNamesDevice.ServiceConnection:
                case ParameterNamesDevice.HttpsServicePathOverride:
                case ParameterNamesDevice.HttpsStreamingPathOverride:
                case ParameterNamesDevice.LockDelayCount:
                case ParameterNamesDevice.RechargeableHardwareConfig:
                case ParameterNamesDevice.SerialNumber:
                case ParameterNamesDevice.UnlockDelayCount:
                case ParameterNamesDevice.FileSyncTimeStamp:
                case ParameterNamesDevice.HardwareConfig:
                case ParameterNamesDevice.RfidDiagnosticTag:
                case ParameterNamesDevice.ServiceLockOutFailedAttempts:
                case ParameterNamesDevice.LastEmployeeAccessName:
                case ParameterNamesDevice.ResumeJoinServiceToken:
                case ParameterNamesDevice.ResumeJoinServiceToken2:
                case ParameterNamesDevice.RfidReadTimeMilliSecs:
                case ParameterNamesDevice.SecondaryBadgeReaderDeviceID:
                case ParameterNamesDevice.RfidReaderConfig:
                case ParameterNamesDevice.InitialServiceConnectionCompleted:
                case ParameterNamesDevice.CameraRgbLock:
                case ParameterNamesDevice.SecurityCamerasEnabled:
                case ParameterNamesDevice.DTS:
                case ParameterNamesDevice.HasLockerHub:
                case ParameterNamesDevice.MacAddresses:
                case ParameterNamesDevice.ForceWindowsPiNetworkSetup:
                {
                    return false;
                }
            }

            // Thrown for any member not listed, with no message, like IsBackedUp.
            throw new NotImplementedException();
        }
    }
}
