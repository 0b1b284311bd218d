/*
 * One run within a silhouette row: its start offset from Ulc.X, and its pixel count.
 */
namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public struct Strip
    {
        public int Offset, Length;
        public Strip(int offset, int length)
        {
            Offset = offset;
            Length = length;
        }
    }
}
