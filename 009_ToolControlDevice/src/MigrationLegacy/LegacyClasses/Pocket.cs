namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// A legacy pocket. PocketID joins the drawer code and the foam file SNumber as digits; Drawer
    /// is 1 to 14. Tolerance 5 to 50 is a legacy tolerance, byte.MaxValue or null means none.
    /// </summary>
    public class Pocket
    {
        public int PocketID { get; set; }
        public int Drawer { get; set; }
        public int? Tolerance { get; set; }
    }
}
