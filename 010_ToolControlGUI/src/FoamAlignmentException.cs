using System;
using System.Drawing;
using ToolControlGUI.OpticalToolBox.FoamFiles;

namespace ToolControlGUI
{
    /// <summary>
    /// Raised when a foam file's items cannot be fitted to the drawer image. It carries what the
    /// error screen shows: the foam items that found no fit, the drawer image, and where they were
    /// looked for on it.
    /// </summary>
    public class FoamAlignmentException : Exception
    {
        public FoamAlignmentException(AbstractImageArray foamFile, Bitmap drawerImage, Rectangle errorBoundary)
            : base(SilMask.STD_ALIGN_EXCEPTION_MESSAGE)
        {
            FoamFile = foamFile;
            DrawerImage = drawerImage;
            ErrorBoundary = errorBoundary;
        }

        /// <summary>
        /// The foam items that found no fit, as an image (for example the SilMask of their group).
        /// </summary>
        public object FoamFile { get; }
        public Bitmap DrawerImage { get; }
        public Rectangle ErrorBoundary { get; }
    }
}
