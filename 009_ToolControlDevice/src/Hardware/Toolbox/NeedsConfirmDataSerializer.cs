/*
 * Converts needs-confirm employee data to and from compact JSON. The properties use the short keys
 * "SU" and "IU", and serialization has no indentation, so a value looks like {"SU":5,"IU":7}.
 */
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.Toolbox
{
    public static class NeedsConfirmDataSerializer
    {
        public static NeedsConfirmData DeserializeFromString(string serialized)
        {
            return JsonConvert.DeserializeObject<NeedsConfirmData>(serialized);
        }

        public static string SerializeToString(NeedsConfirmData data)
        {
            return JsonConvert.SerializeObject(data, Formatting.None);
        }

    }

    [System.Serializable]
    public class NeedsConfirmData
    {
        [JsonProperty("SU")]
        public int SetForUserEmployeeId { get; set; }

        [JsonProperty("IU")]
        public int IssuedToEmployeeId { get; set;  }
    }
}
