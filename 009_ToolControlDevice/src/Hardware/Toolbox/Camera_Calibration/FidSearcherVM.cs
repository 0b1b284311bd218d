/*
 * Builds an engineering overlay image from a fid search result. The averaged image becomes grey
 * pixels, pixels that passed the threshold are painted red, and markers for size-valid blobs and
 * fid candidates are drawn on before the image is loaded.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using ToolControlGUI;
using ToolControlGUI.Shared.Images;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class FidSearcherVM : AbstractImageOverlayVM
    {
        public FidSearcherVM(FidSearcher fidSearcher, IDisplayManagerInfo info, string instructions = null) : base(instructions, info, true)
        {
            if (instructions == null) UserInstructions = $"{GUIStrings.EngineeringData}: Dot Detection";

            // Copying one value into all three bytes gives a neutral grey, e.g. 100 becomes
            // 0x646464.
            var image = fidSearcher.AverageColorImageData.Select(a => (a << 16) | (a << 8) | a).ToArray();
            for (int i = 0; i < image.Length; i++)
            {
                // ThresholdedImageData is indexed per pixel like the image, so it must be at least
                // as long.
                if (fidSearcher.ThresholdedImageData[i]) image[i] = Color.Red.ToArgb();
            }
            // Size-valid blobs are marked yellow and fid candidates spring green.
            image.AddFidIndicators(fidSearcher.Resolution, new List<(List<FidCandidate> Fids, Color IndicatorColor)>
            {
                (fidSearcher.ValidSizedBlobs, Color.Yellow),
                (fidSearcher.FidCandidates, Color.SpringGreen),
            });

            LoadImageSource(image, fidSearcher.Resolution);
        }
    }
}
