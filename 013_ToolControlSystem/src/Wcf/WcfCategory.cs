/*
 * Holds a serializable category with an integer id and a name, shown on screen by its name and
 * logged as one semicolon-separated line.
 */
using Newtonsoft.Json;
using System;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ToolControlSystem.Interfaces;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfCategory : ILoggable, IScreenObject, I_IdObject
    {
        public WcfCategory(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Leaves Id at zero and Name null for subclasses.
        /// </summary>
        protected WcfCategory()
        {
        }

        [ExcludeFromUpdateTest]
        [DataMember]
        public int Id { get; set; }
        [DataMember]
        public string Name { get; set; }

        public string DisplayName
        {
            get { return Name; }
        }

        # region Implementation of ILoggable

        public string LogInfo()
        {
            StringBuilder sb = new StringBuilder();
            // For Id 5 and Name "Tools" the result is "Id = 5; Name = Tools; ", and a null Name
            // gives "Name = ; ".
            sb.Append(string.Format("{0} = {1}; ", "Id", Id));
            sb.Append("Name = " + Name + "; ");

            return (sb.ToString());
        }
        # endregion
    }

}
