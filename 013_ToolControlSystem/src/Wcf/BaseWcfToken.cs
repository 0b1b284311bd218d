using System;
using System.Runtime.Serialization;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// An access token: whom it is for (Subject) and, in Unix seconds, when it was issued, from
    /// when and until when it is valid.
    /// </summary>
    [Serializable]
    [DataContract]
    public class BaseWcfToken : ILoggable
    {
        [DataMember]
        public string Subject { get; set; }
        [DataMember]
        public long IssuedAt { get; set; }
        [DataMember]
        public long NotBefore { get; set; }
        [DataMember]
        public long Expires { get; set; }

        /// <summary>
        /// Set by Delete: the update removes the token instead of storing it.
        /// </summary>
        [DataMember]
        public bool IsDeleted { get; set; }

        public DateTime NotBeforeDateTime => DateTimeOffset.FromUnixTimeSeconds(NotBefore).UtcDateTime;

        public DateTime ExpiresDateTime => DateTimeOffset.FromUnixTimeSeconds(Expires).UtcDateTime;

        public void Delete()
        {
            IsDeleted = true;
        }

        public BaseWcfToken(string subject, long issuedAt, long notBefore, long expires)
        {
            Subject = subject;
            IssuedAt = issuedAt;
            NotBefore = notBefore;
            Expires = expires;
        }

        public virtual string LogInfo()
        {
            return $"{nameof(Subject)} = {Subject}; {nameof(IssuedAt)} = {IssuedAt}; {nameof(NotBefore)} = {NotBefore}; {nameof(Expires)} = {Expires}; ";
        }
    }
}
