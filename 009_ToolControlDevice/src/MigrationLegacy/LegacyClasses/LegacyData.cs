using System.Collections.Generic;
using System.Xml.Serialization;

namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// Everything a legacy toolbox or locker held: its parameters, tools, pockets, camera regions
    /// with their trained colors, and which drawers were trained.
    /// </summary>
    public class LegacyData
    {
        /// <summary>
        /// Read from sn.bin, not from the data file.
        /// </summary>
        [XmlIgnore]
        public string SerialNumber { get; set; }

        /// <summary>
        /// null when the legacy device had no box parameters.
        /// </summary>
        public BoxParameters BoxParameters { get; set; }

        public List<Tool> ToolList { get; set; } = new List<Tool>();
        public List<Pocket> PocketList { get; set; } = new List<Pocket>();
        public List<ToolRegion> RegionList { get; set; } = new List<ToolRegion>();
        public List<Color> ColorList { get; set; } = new List<Color>();
        public List<DrawerTrainedData> DrawerTrainedDataList { get; set; } = new List<DrawerTrainedData>();
    }
}
