/*
 * Holds a pocket's trained detection signature as a tree of regions, stored color signatures and
 * colors, and converts it to and from compact JSON whose property names are cut to one or two
 * letters. PocketSignatureFull takes a WCF pocket record and deserializes its Signature text into
 * a PocketSignature. Because the cache is left out of the JSON, it is rebuilt from the record's
 * PocketID during deserialization. The LogInfo methods nest, so each level appends the text of its
 * children.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    public static class SignatureSerializer
    {
        public static PocketSignature DeserializeFromString(string serialized, int pocketId)
        {
            var result = JsonConvert.DeserializeObject<PocketSignature>(serialized);
            // Cache is [JsonIgnore], so it is never restored from the text and must be attached
            // here; its pocket ID comes from the caller, not from the JSON.
            result.Cache = new PocketDetectionCache(pocketId);

            return result;
        }

        public static string SerializeToString(PocketSignature signature)
        {
            return JsonConvert.SerializeObject(signature, Formatting.None); // No indenting to use less memory
        }
    }

    [System.Serializable]
    public class PocketSignature
    {
        [JsonProperty("R")]
        public List<RegionSignature> Regions { get; set; }

        [JsonIgnore]
        public PocketDetectionCache Cache { get; set; }

        /// <summary>
        /// The count is taken from the first region only, and an empty Regions list throws here.
        /// </summary>
        public int GetNumStoredPresentSignatures()
        {
            return Regions[0].StoredPresentSignatureCount();
        }

        public string LogInfo()
        {
            var builder = new System.Text.StringBuilder();
            foreach (var region in Regions)
            {
                builder.AppendLine(region.LogInfo());
            }

            return builder.ToString();
        }

        /// <summary>
        /// True only when both signatures have the same non-zero number of regions and the region
        /// IDs agree position by position, so the same IDs in a different order do not match.
        /// </summary>
        public bool CameraIdsMatch(PocketSignature other)
        {
            if (Regions == null || other.Regions == null || Regions.Count == 0 || Regions.Count != other.Regions.Count) return false;

            for (int i = 0; i < Regions.Count; i++)
            {
                if (Regions[i].CameraRegionID != other.Regions[i].CameraRegionID) return false;
            }

            return true;
        }
    }

    [System.Serializable]
    public class RegionSignature
    {
        [JsonProperty("I")]
        public int CameraRegionID { get; set; }

        [JsonProperty("CN")]
        public int CameraNumber { get; set; }

        [JsonProperty("N")]
        public int NumPixels { get; set; }

        [JsonProperty("S")]
        public List<ColorSignature> StoredSignatures { get; set; }

        /// <summary>
        /// Index 0 of StoredSignatures is read as the absent signature by ToolDetectDataDisplay, so
        /// the rest count as present; for example, 3 stored signatures give 2.
        /// </summary>
        public int StoredPresentSignatureCount()
        {
            return StoredSignatures.Count - 1;
        }

        public string LogInfo()
        {
            var builder = new System.Text.StringBuilder();
            builder.Append($"{nameof(CameraRegionID)}: {CameraRegionID}; ");
            builder.Append($"{nameof(CameraNumber)}: {CameraNumber}; ");
            builder.Append($"{nameof(NumPixels)}: {NumPixels}; ");
            builder.AppendLine();
            foreach (var signature in StoredSignatures)
            {
                builder.AppendLine(signature.LogInfo());
            }

            return builder.ToString();
        }
    }

    [System.Serializable]
    public class ColorSignature
    {
        [JsonProperty("C")]
        public List<ColorData> Colors { get; set; }

        public string LogInfo()
        {
            var builder = new System.Text.StringBuilder();

            foreach (var color in Colors)
            {
                builder.Append(color.LogInfo());
            }

            return builder.ToString();
        }
    }

    public class PocketSignatureFull
    {
        public WcfPocketSignature DataSignature { get; }

        public PocketSignature Signature { get; }

        public bool IsPallet { get; }

        /// <summary>
        /// The signature is deserialized in the constructor, so malformed JSON in the record
        /// surfaces as an exception from this constructor.
        /// </summary>
        public PocketSignatureFull(WcfPocketSignature dbPocketSignature, bool isPallet)
        {
            DataSignature = dbPocketSignature;
            Signature = SignatureSerializer.DeserializeFromString(DataSignature.Signature, dbPocketSignature.PocketID);
            IsPallet = isPallet;
        }
    }
}
