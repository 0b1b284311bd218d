using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// The mail server the service sends its mails through.
    /// </summary>
    [Serializable]
    [DataContract]
    public class SmtpParameters : Common.NotifyPropertyChangedBase, ILoggable
    {
        private bool mEnable;
        [DataMember] public bool Enable
        {
            get { return mEnable; }
            set { mEnable = value; OnPropertyChanged(nameof(Enable)); }
        }
        private string mFromAddress;
        [DataMember] public string FromAddress
        {
            get { return mFromAddress; }
            set { mFromAddress = value; OnPropertyChanged(nameof(FromAddress)); }
        }
        private string mFromName;
        [DataMember] public string FromName
        {
            get { return mFromName; }
            set { mFromName = value; OnPropertyChanged(nameof(FromName)); }
        }
        private string mHostName;
        [DataMember] public string HostName
        {
            get { return mHostName; }
            set { mHostName = value; OnPropertyChanged(nameof(HostName)); }
        }
        private int mHostPort;
        [DataMember] public int HostPort
        {
            get { return mHostPort; }
            set { mHostPort = value; OnPropertyChanged(nameof(HostPort)); }
        }
        private bool mUseSsl;
        [DataMember] public bool UseSsl
        {
            get { return mUseSsl; }
            set { mUseSsl = value; OnPropertyChanged(nameof(UseSsl)); }
        }
        private string mUserName;
        [DataMember] public string UserName
        {
            get { return mUserName; }
            set { mUserName = value; OnPropertyChanged(nameof(UserName)); }
        }

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append($"{nameof(Enable)} = {Enable}; ");
            sb.Append($"{nameof(FromAddress)} = {FromAddress}; ");
            sb.Append($"{nameof(FromName)} = {FromName}; ");
            sb.Append($"{nameof(HostName)} = {HostName}; ");
            sb.Append($"{nameof(HostPort)} = {HostPort}; ");
            sb.Append($"{nameof(UseSsl)} = {UseSsl}; ");
            sb.Append($"{nameof(UserName)} = {UserName}; ");
            return sb.ToString();
        }
    }
}
