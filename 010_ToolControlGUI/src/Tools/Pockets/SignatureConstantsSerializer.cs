/*
 * Converts pocket signature constants to and from compact JSON with Json.NET. A blank stored
 * string reads back as null. The JSON keys are fixed short names, so existing stored strings
 * depend on them and not on the C# property names. Property initializers supply the values for any
 * key absent from the JSON.
 */
using Newtonsoft.Json;
using System;
using ToolControlSystem;

namespace ToolControlGUI.Tools.Pockets
{
    public static class SignatureConstantsSerializer
    {
        public static PocketSignatureConstants DeserializeFromString(string serialized)
        {
            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            // Malformed JSON makes Json.NET throw; only null, empty or whitespace input yields
            // null.
            return JsonConvert.DeserializeObject<PocketSignatureConstants>(serialized) ;
        }

        public static string SerializeToString(PocketSignatureConstants constants)
        {
            // A null argument serializes to the text "null", which is not whitespace and is
            // returned as is.
            var serialized = JsonConvert.SerializeObject(constants, Formatting.None);

            if (string.IsNullOrWhiteSpace(serialized))
            {
                return null;
            }

            return serialized;
        }
    }

    [Serializable]
    public class PocketSignatureConstants
    {
        /// <summary>
        /// A plain constructor leaves Absent and Present null; this factory fills both with
        /// SignatureConstants that carry their initializer values.
        /// </summary>
        public static PocketSignatureConstants Default()
        {
            return new PocketSignatureConstants()
            {
                Absent = new SignatureConstants(),
                Present = new SignatureConstants()
            };
        }

        /// <summary>
        /// Renaming a key here makes existing stored strings lose that value, which then falls back
        /// to the initializer.
        /// </summary>
        [JsonProperty(propertyName: "A")]
        public SignatureConstants Absent { get; set; }

        [JsonProperty(propertyName: "P")]
        public SignatureConstants Present { get; set; }

        /// <summary>
        /// The initial values put the default between the limits: min 12, default 20, max 30.
        /// </summary>
        [JsonProperty(propertyName: "BH")]
        public int BackingHueMax { get; set; } = 30;

        [JsonProperty(propertyName: "BD")]
        public int BackingHueDefault { get; set; } = 20;

        [JsonProperty(propertyName: "BL")]
        public int BackingHueMin { get; set; } = 12;
    }

    [Serializable]
    public class SignatureConstants
    {
        /// <summary>
        /// These initializers also apply when deserializing JSON that lacks the key.
        /// BackingZeroPoint starts at 0.0 and AbsoluteNormalization at false.
        /// </summary>
        [JsonProperty(propertyName: "H")]
        public double HueZeroPoint { get; set; } = 17.88854381999832;

        [JsonProperty(propertyName: "B")]
        public double BackingZeroPoint { get; set; }

        [JsonProperty(propertyName: "S")]
        public double SaturationZeroPoint { get; set; } = 8.94427190999916;

        [JsonProperty(propertyName: "I")]
        public double IntensityZeroPoint { get; set; } = 71.55417527999327;

        [JsonProperty(propertyName: "BP")]
        public double BackingPenaltyZeroPoint { get; set; } = 8.94427190999916;

        [JsonProperty(propertyName:"AN")]
        public bool AbsoluteNormalization { get; set; }
    }
}
