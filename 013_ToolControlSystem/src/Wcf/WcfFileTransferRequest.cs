/*
 * Describes one file transfer: its file type and index, device serial number, file name, timestamp
 * ticks, optional start and end times and a stream token. The KnownType attributes let the data
 * contract serializer carry the two attachment request subclasses where this type is declared. The
 * SerialNumber setter normalizes or replaces what it is given, and Validate rejects negative
 * numbers and names that include a directory part. LogInfo and Validate are virtual so subclasses
 * can extend them.
 */
using System;
using System.IO;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.Text;
using ToolControlSystem.Enums;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract,
        KnownType(typeof(WcfAttachmentPullRequest)),
        KnownType(typeof(WcfAttachmentPushRequest))]
    public class WcfFileTransferRequest
    {
        #region Data Members

        /// <summary>
        /// Has no DataMember, so it is not part of the data contract and arrives at its default of
        /// 0 after deserialization.
        /// </summary>
        [ExcludeFromMatchTest, ExcludeFromUpdateTest]
        public Int32 ID { get; set; }

        [DataMember]
        public FileTypes Type { get; set; }
        [DataMember]
        public Int32 TypeIndex { get; set; }

        private string mSerialNumber;
        /// <summary>
        /// Assigning the current value does nothing; otherwise the validator's normalized output is
        /// stored, or "NoSerialNumber" when validation fails. It is null only until a differing
        /// value is first assigned.
        /// </summary>
        [DataMember]
        public string SerialNumber 
        {
            get
            {
                return mSerialNumber;
            }

            set
            {
                if (mSerialNumber != value)
                {
                    string valid;
                    if (SerialNumberValidator.IsValidSerialNumber(value, out valid))
                    {
                        mSerialNumber = valid;
                    }
                    else
                    {
                        mSerialNumber = "NoSerialNumber";
                    }
                }
            }
        }

        [DataMember]
        public bool DownloadFromService { get; set; }

        [DataMember]
        public string FileName { get; set; }

        [DataMember]
        public long TimeStampTicks { get; set; }

        [DataMember]
        public DateTime? StartTime { get; set; }

        [DataMember]
        public DateTime? EndTime { get; set; }

        [DataMember]
        public string StreamToken { get; set; }

        #endregion

        public virtual string LogInfo()
        {
            StringBuilder log = new StringBuilder();
            log.Append($"{nameof(ID)} = {ID}; ");
            log.Append($"{nameof(Type)} = {Type}; ");
            log.Append($"{nameof(TypeIndex)} = {TypeIndex}; ");
            log.Append($"{nameof(DownloadFromService)} = {DownloadFromService}; ");
            log.Append($"{nameof(SerialNumber)} = {SerialNumber}; ");
            log.Append($"{nameof(TimeStampTicks)} = {TimeStampTicks}; ");
            log.Append($"{nameof(FileName)} = {FileName}; ");
            if (StartTime != null)
            {
                log.Append($"{nameof(StartTime)} = {StartTime}; ");
            }
            if (EndTime != null)
            {
                log.Append($"{nameof(EndTime)} = {EndTime}; ");
            }
            return log.ToString();
        }

        /// <summary>
        /// Throws ArgumentException for the first failing check. Path.GetFileName drops any
        /// directory part, so "logs/a.txt" yields "a.txt", does not match and fails, while "a.txt"
        /// passes. Null FileName or SerialNumber skip their checks, and "NoSerialNumber" passes.
        /// </summary>
        public virtual void Validate()
        {
            if (this.TypeIndex < 0)
            {
                throw new ArgumentException("Invalid index");
            }
            if (this.TimeStampTicks < 0)
            {
                throw new ArgumentException("Invalid timestamp");
            }
            if (this.FileName != null && Path.GetFileName(this.FileName) != this.FileName)
            {
                throw new ArgumentException("Invalid FileName");
            }
            if (this.SerialNumber != null && Path.GetFileName(this.SerialNumber) != this.SerialNumber)
            {
                throw new ArgumentException("Invalid SerialNumber");
            }
        }
    }
}
