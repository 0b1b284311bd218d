namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    /// <summary>
    /// A point or offset in pixels (or foam points).
    /// </summary>
    public struct XY
    {
        public int X, Y;

        public XY(int x, int y)
        {
            X = x;
            Y = y;
        }
    }
}
