/*
 * Holds the audit option that limits an audit to accessed items, and raises a change notification
 * only when the value actually changes. The backing field is marked NonSerialized, while JSON
 * writes the value under the key OIA.
 */
using System;
using Common;
using Newtonsoft.Json;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    public class AuditOptions : NotifyPropertyChangedBase
    {
        [NonSerialized]
        private bool mOnlyIfAccessed;

        public AuditOptions(bool onlyIfAccessed)
        {
            this.OnlyIfAccessed = onlyIfAccessed;
        }
        
        [JsonProperty("OIA")]
        public bool OnlyIfAccessed
        {
            get { return this.mOnlyIfAccessed; }
            set
            {
                if (value == this.mOnlyIfAccessed)
                    return;

                this.mOnlyIfAccessed = value;

                OnPropertyChanged("OnlyIfAccessed");
            }
        }
    }
}
