/*
 * Bundles what a drop-off device is given at login: the employee record, a permission flag array
 * and the device configuration.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace ToolControlSystem.Wcf
{
    [Serializable]
    [DataContract]
    public class WcfDropOffDeviceLogInInfo
    {
        [DataMember]
         public WcfEmployee Employee { get; set; }

        [DataMember]
        public bool[] Permissions { get; set; }

        [DataMember]
        public WcfConfig Configuration { get; set; }
    }
}
