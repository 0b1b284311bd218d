using ToolControlSystem.Wcf;

namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// One entry of a foam file: a tool pocket (silhouette, long tool or pallet) identified by its
    /// S number, or a non-tool cut-out (notch, channel, hole). Pallet children carry the pallet's
    /// S number as ParentSNumber.
    /// </summary>
    public class FoamFileItem
    {
        /// <summary>
        /// Line of the foam file the entry was read from.
        /// </summary>
        public int LineNumber;
        public FoamObjectTypes Type;
        public int SNumber;
        public int? ParentSNumber;
        public string PartNumber;
        public string Description;
        public SilData Silhouette;

        /// <summary>
        /// When set, the ARGB colour the item is painted with in a rendered foam image.
        /// </summary>
        public int? ArbgPaintOverride;

        /// <summary>
        /// Training data taken over from a legacy device for this pocket, if any.
        /// </summary>
        public WcfPocketSignature ImportedSignature;
        public int? ImportedTolerance;
        public WcfTool ImportedToolData;

        /// <summary>
        /// Set when a problem was found with this entry; null when it is valid.
        /// </summary>
        public FoamFileParseCondition Condition { get; private set; }

        /// <summary>
        /// Silhouettes, long tools and pallets hold tools; notches, channels and holes do not.
        /// </summary>
        public bool IsToolType()
        {
            return Type == FoamObjectTypes.Silhouette || Type == FoamObjectTypes.LongTool || Type == FoamObjectTypes.Pallet;
        }

        /// <summary>
        /// Items the cameras watch: every valid entry except the children of a pallet, whose
        /// pocket is the pallet's.
        /// </summary>
        public bool IsSentToCameras()
        {
            return Type != FoamObjectTypes.Error && ParentSNumber == null;
        }

        /// <summary>
        /// The same pocket: same kind, S number, part number and outline.
        /// </summary>
        public bool IsMatch(FoamFileItem other)
        {
            return other != null && Type == other.Type && SNumber == other.SNumber && ParentSNumber == other.ParentSNumber
                && PartNumber == other.PartNumber && Silhouette != null && other.Silhouette != null && Silhouette.IsMatch(other.Silhouette);
        }

        public void AssignCondition(FoamFileParseConditionTypes type, int lineNumber, string extraInfo, string lineText)
        {
            Condition = new FoamFileParseCondition(type, lineNumber, extraInfo, lineText);
        }

        public string LogInfo()
        {
            return $"Line {LineNumber}: {Type} S-{SNumber}{(ParentSNumber != null ? $" (in S-{ParentSNumber})" : string.Empty)} {PartNumber} {Description} {Silhouette?.LogInfo()}";
        }
    }
}
