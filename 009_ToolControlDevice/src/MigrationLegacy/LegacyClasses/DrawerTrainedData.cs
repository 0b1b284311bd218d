namespace MigrationLegacy.LegacyClasses
{
    /// <summary>
    /// Which training steps a legacy drawer (DrawerID 1 to 14) had finished.
    /// </summary>
    public class DrawerTrainedData
    {
        public int DrawerID { get; set; }
        public bool CamerasTrained { get; set; }
        public bool AbsentSigTrained { get; set; }
        public bool PresentSigTrained { get; set; }
    }
}
