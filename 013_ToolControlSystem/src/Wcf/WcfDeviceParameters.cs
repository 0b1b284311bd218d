/*
 * Plain settings object for one device, with no data-contract attributes. It holds hardware and
 * battery configuration, lock and shutdown state, heartbeat and file-sync times, pending
 * join-service resume credentials, RFID and camera options, the chosen label and receipt printers,
 * and nested service connection and service parameter objects. ClearPrinters and GetPrinters work
 * only on the two printer slots. LogInfo writes a multi-line diagnostic summary in which token
 * values are reduced to presence markers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Text;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    public class WcfDeviceParameters
    {
        public string SerialNumber { get; set; }
        public DeviceHardwareTypes HardwareConfig { get; set; }
        public BatteryControlConfig RechargeableHardwareConfig { get; set; }
        public bool Locked { get; set; }
        public bool ProperShutdown { get; set; }
        public int? LoggedInEmployeeId { get; set; }
        public DateTime HeartbeatTime { get; set; }
        public DateTime? FileSyncTimeStamp { get; set; }
        public int ServiceLockoutFailedAttempts { get; set; }
        public string LastEmployeeAccessName { get; set; }
        /// <summary>
        /// Defaults to false, so a new instance makes LogInfo emit its FALSE warning until the flag
        /// is set.
        /// </summary>
        public bool InitialServiceConnectionCompleted { get; set; } = false;
        public string MacAddresses { get; set; }
        public bool ZoomIDEnabled { get; set; }

        /// <summary>
        /// The three resume fields default to null. LogInfo treats a non-null
        /// ResumeJoinServiceCredentialType as the sign that a resume entry exists.
        /// </summary>
        public string ResumeJoinServiceToken { get; set; } = null;
        public int? ResumeJoinServiceCredentialType { get; set; } = null;
        public string ResumeJoinServiceToken2 { get; set; } = null;

        public int LockDelayCount { get; set; }
        public int UnlockDelayCount { get; set; }

        public string RfidDiagnosticTag { get; set; }

        public int RfidReadTimeMilliSecs { get; set; }

        public string RfidReaderConfig { get; set; }
        
        /// <summary>
        /// Starts as a fresh instance. LogInfo calls its LogInfo without a null check, so this
        /// property is expected to stay non-null.
        /// </summary>
        public ServiceConnectionParameters ServiceConnectionParams { get; set; } = new ServiceConnectionParameters();

        public bool SecurityCamerasEnabled { get; set; }
        public bool HasLockerHub { get; set; }

        public WcfServiceParameters ServiceParameters { get; set; }

        /// <summary>
        /// The two printer slots are independent; either may be null, meaning no printer of that
        /// kind is chosen.
        /// </summary>
        public NameId PrinterLabel { get; set; } = null;
        public NameId PrinterReceipt {get; set; } = null;

        public int? SecondaryBadgeReaderDeviceID { get; set; }

        public bool CameraRgbLock { get; set; }

        public string DeviceTokenString { get; set; }

        public bool ForceWindowsPiNetworkSetup { get; set; }

        /// <summary>
        /// Resets both printer slots to null; afterwards GetPrinters returns an empty list.
        /// </summary>
        public void ClearPrinters()
        {
            PrinterLabel = null;
            PrinterReceipt = null;
        }

        /// <summary>
        /// Returns the label printer first and the receipt printer second, dropping nulls. For
        /// example, with only PrinterReceipt set, the result is a one-element list holding that
        /// receipt printer.
        /// </summary>
        public List<NameId> GetPrinters()
        {
            return new List<NameId> { PrinterLabel, PrinterReceipt }.Where(p => p != null).ToList();
        }

        /// <summary>
        /// Writes an optional resume-join header line, then an optional warning line, then the
        /// settings. The first group of settings shares one line, and later groups each begin with
        /// a newline.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder retInfo = new StringBuilder();
            
            // Only the credential type value is printed. The two tokens are reported as "is not
            // null" and their contents are never written.
            if (ResumeJoinServiceCredentialType != null)
            {
                retInfo.Append($"-- Resume join service entry detected -- ");
                retInfo.Append($"{nameof(ResumeJoinServiceCredentialType)} {ResumeJoinServiceCredentialType.Value}; ");
                if (ResumeJoinServiceToken != null)
                {
                    retInfo.Append($"{nameof(ResumeJoinServiceToken)} is not null; ");
                }

                if (ResumeJoinServiceToken2 != null)
                {
                    retInfo.Append($"{nameof(ResumeJoinServiceToken2)} is not null; ");
                }

                retInfo.AppendLine();
            }

            // The warning is emitted only while the initial service connection has not completed.
            if (!InitialServiceConnectionCompleted)
            {
                retInfo.AppendLine("*** InitialServiceConnectionCompleted : FALSE ***");
            }
            
            retInfo.Append("SerialNumber = " + SerialNumber + "; ");
            retInfo.Append($"{nameof(HardwareConfig)} = {HardwareConfig}; ");
            retInfo.Append($"{nameof(Locked)} = {Locked}; ");
            retInfo.Append($"{nameof(ProperShutdown)} = {ProperShutdown}; ");
            retInfo.Append($"{nameof(HeartbeatTime)} = {HeartbeatTime}; ");
            // A null LoggedInEmployeeId is written as an empty value rather than a number.
            retInfo.Append("LoggedInEmployeeId = " + (!LoggedInEmployeeId.HasValue ? string.Empty : LoggedInEmployeeId.Value.ToString()) + "; ");

            retInfo.Append("ServiceConnectionParams = " + this.ServiceConnectionParams.LogInfo() + "; ");
            if (FileSyncTimeStamp != null)
            {
                retInfo.Append($"{nameof(FileSyncTimeStamp)} = {FileSyncTimeStamp.Value}; ");
            }
            retInfo.Append("LastEmployeeAccessName = " + LastEmployeeAccessName + "; ");
            retInfo.Append($"{nameof(LockDelayCount)} = {LockDelayCount}; ");
            retInfo.Append($"{nameof(RechargeableHardwareConfig)} = {RechargeableHardwareConfig}; ");
            retInfo.Append("RfidDiagnosticTag = " + RfidDiagnosticTag + "; ");
            retInfo.Append($"{nameof(ServiceLockoutFailedAttempts)} = {ServiceLockoutFailedAttempts}; ");
            retInfo.Append($"{nameof(UnlockDelayCount)} = {UnlockDelayCount}; ");
            // With no printer chosen, both null-conditionals yield nothing and the entry reads
            // "PrinterLabel =  / ; ".
            retInfo.Append($"{nameof(PrinterLabel)} = {PrinterLabel?.Id} / {PrinterLabel?.DisplayName}; ");
            retInfo.Append($"{nameof(PrinterReceipt)} = {PrinterReceipt?.Id} / {PrinterReceipt?.DisplayName}; ");
            if (SecondaryBadgeReaderDeviceID != null)
            {
                retInfo.Append($"{nameof(SecondaryBadgeReaderDeviceID)} = {SecondaryBadgeReaderDeviceID.Value}; ");
            }

            // A null ServiceParameters yields an empty value, unlike ServiceConnectionParams
            // above, which is called without a null check.
            retInfo.Append("\nServiceParameters = " + ServiceParameters?.LogInfo() + "; ");

            retInfo.Append($"\n{nameof(RfidReadTimeMilliSecs)} = {RfidReadTimeMilliSecs}; ");
            if (RfidReaderConfig != null)
            {
                retInfo.Append($"\n{nameof(RfidReaderConfig)} = {RfidReaderConfig}; ");
            }

            retInfo.Append($"\n{nameof(ZoomIDEnabled)} = {ZoomIDEnabled}; ");
            retInfo.Append($"\n{nameof(CameraRgbLock)} = {CameraRgbLock}; ");
            retInfo.Append($"\n{nameof(SecurityCamerasEnabled)} = {SecurityCamerasEnabled}; ");
            // Only whether a device token exists is logged, as HAS VALUE or NULL; the token text
            // itself is not written.
            retInfo.Append("\nDeviceTokenString = " + (DeviceTokenString != null ? "HAS VALUE" : "NULL") + "; ");
            retInfo.Append($"\n{nameof(HasLockerHub)} = {HasLockerHub}; ");
            retInfo.Append("\nMacAddresses = " + MacAddresses + "; ");
            retInfo.Append($"\n{nameof(ForceWindowsPiNetworkSetup)} = {ForceWindowsPiNetworkSetup}; ");

            return retInfo.ToString();
        }
    }
}
