/*
 * Holds one drawer's camera-training, signature-training and bad-scan status so it can be
 * exchanged over WCF and written to logs. The numbered constructor starts a drawer as untrained
 * with BadScan set and all four dates at one fixed 2000-01-01 01:01:01 value. Camera training must
 * come first: completing it clears both signature flags, and the two signature methods change
 * nothing until camera training is valid. LogInfo renders every field as one semicolon-separated
 * line.
 */
using System;
using System.Linq;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;
using System.ServiceModel;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDrawerData : ILoggable
    {
        /// <summary>
        /// Shared by all four dates in LogInfo; minute precision, and used with the invariant
        /// culture so month/day order does not follow the machine's culture.
        /// </summary>
        private const string DateTimeLogFormatString = "MM/dd/yyyy HH:mm";

        [DataMember, ExcludeFromUpdateTest]
        public int DrawerNumber { get; set; }

        [DataMember]
        public bool ValidCameraTraining { get; set; }

        [DataMember]
        public DateTime CameraTrainingDateTime { get; set; }

        [DataMember]
        public bool ValidSignatureTraining { get; set; }

        [DataMember]
        public DateTime FullSignatureTrainingDateTime { get; set; }

        [DataMember]
        public bool HasIndividualSignatureTraining { get; set; }

        [DataMember]
        public DateTime IndividualSignatureTrainingDateTime { get; set; }

        [DataMember]
        public bool BadScan { get; set; }

        [DataMember]
        public DateTime BadScanDateTime { get; set; }

        /// <summary>
        /// Leaves every flag false, BadScan included, and every date at DateTime.MinValue, unlike
        /// the numbered constructor.
        /// </summary>
        public WcfDrawerData()
        {

        }

        public WcfDrawerData(int drawerNumber)
        {
            this.DrawerNumber = drawerNumber;

            this.ValidCameraTraining = false;
            this.ValidSignatureTraining = false;
            this.HasIndividualSignatureTraining = false;
            // A new drawer starts with a bad scan recorded, so it is flagged until other code
            // clears BadScan.
            this.BadScan = true;
            // One shared value for all four dates; LogInfo prints it as "01/01/2000 01:01 UTC".
            var timestamp = new DateTime(2000, 1, 1, 1, 1, 1);
            this.CameraTrainingDateTime = timestamp;
            this.FullSignatureTrainingDateTime = timestamp;
            this.IndividualSignatureTrainingDateTime = timestamp;
            this.BadScanDateTime = timestamp;
        }

        /// <summary>
        /// Stamps UTC now and marks camera training valid, then invalidates both signature
        /// trainings, so any signature training must be redone after this call.
        /// </summary>
        public void CameraTrainingCompleted()
        {
            this.CameraTrainingDateTime = DateTime.UtcNow;
            this.ValidCameraTraining = true;
            this.ValidSignatureTraining = false;
            this.HasIndividualSignatureTraining = false;
        }

        /// <summary>
        /// Does nothing, not even the timestamp, unless camera training is currently valid.
        /// </summary>
        public void FullSignatureTrainingCompleted()
        {
            if (this.ValidCameraTraining)
            {
                this.ValidSignatureTraining = true;
                this.FullSignatureTrainingDateTime = DateTime.UtcNow;
            }
        }

        public void IndividualSignatureTrainingCompleted()
        {
            if (this.ValidCameraTraining)
            {
                this.HasIndividualSignatureTraining = true;
                this.IndividualSignatureTrainingDateTime = DateTime.UtcNow;
            }
        }

        /// <summary>
        /// Dates are labelled UTC because the completion methods store DateTime.UtcNow; the
        /// constructor's fixed date gets the same label.
        /// </summary>
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();

            info.Append($"{nameof(DrawerNumber)}: {DrawerNumber}; ");

            info.Append($"{nameof(ValidCameraTraining)}: {ValidCameraTraining}; ");
            info.Append($"{nameof(CameraTrainingDateTime)}: {CameraTrainingDateTime.ToString(DateTimeLogFormatString, CultureInfo.InvariantCulture)} UTC; ");

            info.Append($"{nameof(ValidSignatureTraining)}: {ValidSignatureTraining}; ");
            info.Append($"{nameof(FullSignatureTrainingDateTime)}: {FullSignatureTrainingDateTime.ToString(DateTimeLogFormatString, CultureInfo.InvariantCulture)} UTC; ");

            info.Append($"{nameof(HasIndividualSignatureTraining)}: {HasIndividualSignatureTraining}; ");
            info.Append($"{nameof(IndividualSignatureTrainingDateTime)}: {IndividualSignatureTrainingDateTime.ToString(DateTimeLogFormatString, CultureInfo.InvariantCulture)} UTC; ");

            info.Append($"{nameof(BadScan)}: {BadScan}; ");
            info.Append($"{nameof(BadScanDateTime)}: {BadScanDateTime.ToString(DateTimeLogFormatString, CultureInfo.InvariantCulture)} UTC; ");

            return info.ToString();
        }
    }
}
