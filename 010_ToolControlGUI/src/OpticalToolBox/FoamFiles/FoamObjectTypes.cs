namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// Error is the last member and marks an object that could not be classified.
    /// </summary>
    public enum FoamObjectTypes
    {
        Silhouette, Pallet, Notch, Channel, Hole, Error
    }
}
