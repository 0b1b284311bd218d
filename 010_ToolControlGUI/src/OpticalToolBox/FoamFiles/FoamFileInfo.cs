namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// The header of a foam file: the "Name: value" lines above its entries. Every non-empty
    /// property is shown to the user when a foam file is confirmed.
    /// </summary>
    public class FoamFileInfo
    {
        public string Customer { get; set; }
        public string Layout { get; set; }
        public string Drawer { get; set; }
        public string Revision { get; set; }
        public string Date { get; set; }
    }
}
