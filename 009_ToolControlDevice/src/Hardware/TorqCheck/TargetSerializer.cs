using System.Collections.Generic;
using Newtonsoft.Json;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// Targets as a JSON array; an empty text gives null.
    /// </summary>
    public static class TargetSerializer {
        public static string SerializeToString(List<Target> targets) {
            return JsonConvert.SerializeObject(targets);
        }

        public static List<Target> DeserializeFromString(string serialized) {
            return JsonConvert.DeserializeObject<List<Target>>(serialized);
        }
    }
}
