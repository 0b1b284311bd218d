namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// Error marks an object that could not be classified.
    /// </summary>
    public enum FoamObjectTypes
    {
        Silhouette, Pallet, Notch, Channel, Hole, Error, LongTool
    }
}
