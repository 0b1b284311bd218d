/*
 * Finds roughly round bright spots in a camera calibration image and keeps those whose size and
 * shape fit an expected fiducial spacing. FidSearcher's constructor runs the whole pipeline once.
 * It debayers the image, averages the three colour channels into gray levels, thresholds each
 * pixel against the contrast of a horizontal window, then flood-fills the bright pixels into
 * blobs. Each blob becomes a FidCandidate, which turns flat pixel indices into points and caches
 * its size, centre and compactness on first use. Blobs that pass the size test are collected in
 * ValidSizedBlobs, those that also pass the compactness test go into FidCandidates, and
 * AddFidIndicators can paint such nested groups back into an image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Media;
using System.Text;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem.Enums;
using GuiShared.ViewModels;
using Common.EventAggregator.Events;
using ToolControlGUI;
using GuiShared;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /// <summary>
    /// A connected group of bright pixels; Size, Center and Circularity are computed from Pixels on
    /// first access and then cached.
    /// </summary>
    public class FidCandidate
    {
        // Small post processing should be done to ensure that two superimposed candidates are split into
        // being two seperate candidates. 
        public List<Point> Pixels { get; }
        
        /// <summary>
        /// Number of blob pixels that had at least one dark neighbour during the flood fill, a
        /// pixel count rather than a geometric length.
        /// </summary>
        private int mPerimeter;

        private Size? mSize;
        public Size Size { get
            {
                if (!mSize.HasValue)
                    mSize = new Size(Pixels.Max(p => p.X) - Pixels.Min(p => p.X), Pixels.Max(p => p.Y) - Pixels.Min(p => p.Y));
                return mSize.Value;
            } }

        private System.Windows.Point? mCenter;
        public System.Windows.Point Center { get {
                if (!mCenter.HasValue)
                    mCenter = new System.Windows.Point(Pixels.Average(p => p.X), Pixels.Average(p => p.Y));
                return mCenter.Value;
            } }

        private double? mCircularity;
        public double Circularity { get
            {
                if (!mCircularity.HasValue)
                    mCircularity = (double)(mPerimeter * mPerimeter) / Pixels.Count;
                return mCircularity.Value;
            } }

        public FidCandidate(List<int> pixelIndices, int resolutionH, int perimeter)
        {
            // Indices are row-major, so index 1283 at width 640 becomes (3, 2).
            Pixels = pixelIndices.Select(p => new Point(p % resolutionH, p / resolutionH)).ToList();
            mPerimeter = perimeter;
        }

        public double Distance(FidCandidate fid)
        {
            return Distance(fid.Center.X, fid.Center.Y);
        }

        public double Distance(double x, double y)
        {
            return Math.Sqrt(Math.Pow(x - Center.X, 2) + Math.Pow(y - Center.Y, 2));
        }

        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append(nameof(FidCandidate));
            sb.Append($"{nameof(Size)} = {Size}; ");
            sb.Append($"{nameof(Center)} = {Center}; ");
            sb.Append($"{nameof(Circularity)} = {Circularity}; ");
            sb.Append($"# of {nameof(Pixels)} = {Pixels.Count}; ");
            return sb.ToString();
        }
    }

    public static class FidCandidateExtensions
    {
        /// <summary>
        /// Paints each group's pixels into the ARGB image with that group's colour, skipping
        /// candidates that also appear in the following group, which is painted with its own colour
        /// instead. Except uses reference equality here. Nested lists built from the same objects,
        /// such as ValidSizedBlobs followed by FidCandidates, therefore show the rejected blobs in
        /// the first colour and the accepted ones in the second.
        /// </summary>
        public static void AddFidIndicators(this int[] imageData, Size resolution, List<(List<FidCandidate>, Color)> fidGroups)
        {
            for (int i = 0; i < fidGroups.Count(); i++)
            {
                // The last group has no follower, so all its candidates are painted.
                var previousGroup = i + 1 < fidGroups.Count ? fidGroups[i + 1].Item1 : new List<FidCandidate>();

                var color = fidGroups[i].Item2.ToArgb();
                                              
                foreach (var p in fidGroups[i].Item1.Except(previousGroup).SelectMany(f => f.Pixels)) 
                {
                    // Row-major index, matching the layout FidCandidate was built from.
                    var index = p.X + p.Y * resolution.Width;
                    imageData[index] = color;
                }
            }
        }
    }

    public class FidSearcher
    {
        /// <summary>
        /// Upper limit for Circularity; blobs above it are dropped as not round enough.
        /// </summary>
        private const double FID_CIRCULARITY_MAX = 16;
        public List<FidCandidate> FidCandidates { get; private set; }

        /// <summary>
        /// Blobs that passed the size test, whatever their circularity; filled as a side effect of
        /// the constructor's search.
        /// </summary>
        public List<FidCandidate> ValidSizedBlobs { get; } = new List<FidCandidate>();

        /// <summary>
        /// Average grayscale of the calibration image data
        /// </summary>
        public int[] AverageColorImageData { get; }
        public Size Resolution { get; }

        /// <summary>
        /// One flag per pixel, true where the pixel is brighter than the midpoint of its contrast
        /// window.
        /// </summary>
        public bool[] ThresholdedImageData { get; }

        /// <summary>
        /// Allowed deviation of blob width and height from the expected size, plus or minus 33%.
        /// </summary>
        private const double FID_DIAMETER_ERROR_PERCENTAGE = 0.33;

        /// <summary>
        /// Gray-level span (0 to 255 scale) a window must have before its centre pixel is
        /// classified; flatter windows leave the pixel false.
        /// </summary>
        private const int CONTRAST_MINIMUM = 40;

        #region Constructors
        public FidSearcher(CalibrationImage calImage, double expectedFidSpacingPixels)
        {
            Resolution = calImage.Resolution;
            var calImageData = new CalibrationImageDebayered(calImage).ImageData;
            // Sums the red, green and blue bytes of each packed pixel and divides by three, giving
            // a gray level from 0 to 255.
            AverageColorImageData = calImageData.Select(d => (((d & 0xFF0000) >> 16) +
                                   ((d & 0x00FF00) >> 8) +
                                   ((d & 0x0000FF))) / 3).ToArray();
            // Resolution must be set first because the blob search reads it, and the search also
            // fills ValidSizedBlobs as it runs.
            ThresholdedImageData = ThresholdCalImage(AverageColorImageData, expectedFidSpacingPixels);
            FidCandidates = FindFidCandidates(ThresholdedImageData, expectedFidSpacingPixels);
        }
        #endregion

        #region Logger Functions
        public string LogInfo()
        {
            var sb = new StringBuilder();
            sb.Append($"# {nameof(ThresholdedImageData)}: {ThresholdedImageData.Count(d => d)}");
            sb.Append($"# {nameof(ValidSizedBlobs)}: {ValidSizedBlobs.Count}");
            sb.Append($"# {nameof(FidCandidates)}: {FidCandidates.Count}");
            return sb.ToString();
        }
        #endregion

        #region Steps
        // Any pixel where the min/max contrast ratio is above the min contrast ratio is thresholded to 
        // being a bright spot / dark spot. This thresholding effect will still mean that brighter spots 
        // are able to expand into surrounding lower contrast spaces. This can end up with superimposed
        // fiducals being considered as one entry.
        private bool[] ThresholdCalImage(int[] monochromeImageData, double expectedFidSpacing)
        {
            var thresholdedPixels = new bool[monochromeImageData.Length];

            // The window length is the rounded spacing and the tested pixel lies half a window in;
            // e.g. spacing 10.4 gives a 10-pixel window at i..i+9 whose pixel i+5 is classified.
            var expectedFidSpacingInt = (int)Math.Round(expectedFidSpacing);
            var expectedFidSpacingHalf = expectedFidSpacingInt / 2;

            // Windows run over the flat array, so near a row end they take pixels from the next
            // row, and the last positions never get a full window and stay false.
            for (int i = 0; i < thresholdedPixels.Length - expectedFidSpacingInt; i++)
            {
                // This should be a slower operation than a pixel by pixel shift, but it's less
                // code than writing a rolling comparer for a consistently predictable range.
                var rect = new int[expectedFidSpacingInt];
                Array.Copy(monochromeImageData, i, rect, 0, expectedFidSpacingInt);
                var max = rect.Max(p => p);
                var min = rect.Min(p => p);
                // With window min 20 and max 200 the midpoint is 110, so a centre of 150 becomes
                // true and 90 stays false.
                if (max - min >= CONTRAST_MINIMUM)
                    thresholdedPixels[i + expectedFidSpacingHalf] = monochromeImageData[i + expectedFidSpacingHalf] > (max + min) / 2;
            }
            return thresholdedPixels;
        }

        private List<FidCandidate> FindFidCandidates(bool[] thresholdedPixels, double expectedFidSpacing)
        {
            // Fiducial diameter is taken as two thirds of the spacing, e.g. spacing 30 gives an
            // expected size of 20.
            const double FID_INTERPOLATION_RATIO = .6666666666666666;
            var expectedFidSize = expectedFidSpacing * FID_INTERPOLATION_RATIO;

            var visited = new bool[thresholdedPixels.Length];
            var fidCandidates = new List<FidCandidate>();

            // Every pixel is offered as a seed; visited and dark pixels return null at once, so
            // each blob is built once, from its first pixel in row order.
            for (int i = 0; i < visited.Length; i++)
            {
                var candidate = GetFidCandidate(i, visited, thresholdedPixels, expectedFidSize);
                if (candidate != null)
                    fidCandidates.Add(candidate);
            }

            return fidCandidates;
        }

        private FidCandidate GetFidCandidate(int startingIndex, bool[] visited, bool[] thresholded, double expectedFidSize)
        {
            if (visited[startingIndex] || !thresholded[startingIndex])
                return null;

            visited[startingIndex] = true;
            var blob = new List<int>() { startingIndex };

            var perimeter = 0;

            var bfsQueue = new Queue<int>();
            bfsQueue.Enqueue(startingIndex);

            while (bfsQueue.Count > 0)
            {
                var current = bfsQueue.Dequeue();

                var adjacentBlobs = new List<int>();

                // One to the left if room to the left
                if (current >= 1)
                {
                    adjacentBlobs.Add(current - 1);

                    // One up if room above
                    if (current >= Resolution.Width)
                        adjacentBlobs.Add(current - Resolution.Width);
                }

                // One to the right if room to the right
                if (current + 1 < visited.Length)
                {
                    adjacentBlobs.Add(current + 1);

                    // One down if room below
                    if (current + Resolution.Width < visited.Length)
                        adjacentBlobs.Add(current + Resolution.Width);
                }

                // A pixel adds one to the perimeter if any examined neighbour is dark, however
                // many are.
                bool edgeFound = false;
                foreach (var adj in adjacentBlobs)
                {
                    // Only visit pixels thresholded to white
                    if (thresholded[adj])
                    {
                        if (!visited[adj])
                        {
                            // Marking on enqueue rather than on dequeue keeps a pixel from being
                            // queued twice.
                            visited[adj] = true;
                            bfsQueue.Enqueue(adj);
                            blob.Add(adj);
                        }
                    }
                    else
                        edgeFound = true;
                }

                if (edgeFound)
                    perimeter++;
            }

            var fidCand = new FidCandidate(blob, Resolution.Width, perimeter);

            // With expected size 20 the bounds are 13.4 and 26.6, and both width and height must
            // fall inside them.
            var maxBlobDimension = expectedFidSize * (1 + FID_DIAMETER_ERROR_PERCENTAGE);
            var minBlobDimension = expectedFidSize * (1 - FID_DIAMETER_ERROR_PERCENTAGE);

            if (fidCand.Size.Height > maxBlobDimension ||
                fidCand.Size.Width > maxBlobDimension ||
                fidCand.Size.Height < minBlobDimension ||
                fidCand.Size.Width < minBlobDimension)
                return null;

            // Recorded before the circularity check, so ValidSizedBlobs also holds blobs later
            // rejected for shape.
            ValidSizedBlobs.Add(fidCand);

            if (fidCand.Circularity > FID_CIRCULARITY_MAX)
                return null;

            return fidCand;
        }

        #endregion
    }



}
