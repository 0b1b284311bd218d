/*
 * Locates the position strip in a calibration image. Fid candidates from a FidSearcher are first
 * filtered down to those with enough neighbours in a two-column window. A sweep across X then
 * groups each window's dots into rows by Y and codes each row as a number from its dots' columns.
 * The longest run of adjacent rows whose codes appear in the strip pattern is kept. All detection
 * runs once in the constructor, filling mNonIsolatedFids and mPositionStripSegment before IsValid,
 * the margin callback or the image code read them. The kept rows yield validity, a centre column,
 * an averaged fid spacing and a lazily built annotated image.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using static ToolControlDevice.Hardware.Toolbox.Camera_Calibration.CalibrationConstants;
using static ToolControlDevice.Hardware.Toolbox.Camera_Calibration.FidCandidateExtensions;
using ToolControlSystem.LocalizedText;
using ToolControlGUI.Shared.Images;
using System.Windows;
using ToolControlDevice.Hardware.Commands;
using System.Text;
using Point = System.Windows.Point;
using Size = System.Drawing.Size;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    /*PositionStripFinder groups dots into vertical rows of at most 2 dots, then finds consecutive rows
     * whose values match the position strip pattern. The strip is rejected if there are less than 5 rows.
     */
    public class PositionStripFinder : IFinder
    {
        /// <summary>
        /// Shared by CreateImageData and GetDotColorLegend so the legend matches the markers; the
        /// three fid lists drawn with them are nested (segment within non-isolated within all
        /// candidates).
        /// </summary>
        public static readonly Color ISOLATED_FID_COLOR = Color.Red;
        public static readonly Color ISOLATED_ROW_COLOR = Color.Yellow;
        public static readonly Color VALID_PATTERN_COLOR = Color.SpringGreen;

        /// <summary>
        /// A strip, a row window and a neighbour window all need at least this many rows or dots.
        /// </summary>
        private const int MIN_NUM_ROWS = 5;

        public FidSearcher FidSearcher;
        /// <summary>
        /// Set once by FindPositionStrip during construction; ImageData and LogInfo read it without
        /// a null check.
        /// </summary>
        private List<FidCandidate> mNonIsolatedFids;
        private List<PositionStripRow> mPositionStripSegment;
        /// <summary>
        /// Called with this finder only when IsValid holds; a non-null return becomes
        /// VerifiedSummary.
        /// </summary>
        private readonly Func<PositionStripFinder, string> mDotLocationMarginCheck;
        private readonly double mExpectedFidSpacing;

        /// <summary>
        /// Midpoint of the leftmost and rightmost fid X in the kept segment, rounded; fids at X 100
        /// and 120 give 110.
        /// </summary>
        public int CenterXInCalibrationRawSpace => (int)Math.Round(((from x in mPositionStripSegment.SelectMany(s => s.Fids).Select(f => f.Center.X).OrderBy(x => x) select x).ToList() is List<double> x1
                                                                           ? x1.Last() + x1.First()
                                                                           : 0) / 2);

        public Commands.CalibrationImage CalImage { get; }

        /// <summary>
        /// Dash-joined pattern entries from index Length / 2 onward; segments are matched against
        /// this text as a substring.
        /// </summary>
        private readonly string mFrontHalfPatternString = string.Join("-", PositionStrip.POSITION_STRIP_PATTERN.Skip(PositionStrip.POSITION_STRIP_PATTERN.Length / 2));

        public PositionStripFinder(Commands.CalibrationImage calImage, double expectedFidSpacing, Func<PositionStripFinder, string> dotLocationMarginCheck)
        {
            CalImage = calImage;
            mExpectedFidSpacing = expectedFidSpacing;
            mDotLocationMarginCheck = dotLocationMarginCheck;
            FidSearcher = new FidSearcher(calImage, expectedFidSpacing);
            // Runs last so every field the detection and the callback read is already assigned.
            FindPositionStrip();
        }

        private bool IsInPatternFrontHalf(List<PositionStripRow> segment)
        {
            // A segment fits when its dash-joined row values appear as a contiguous run inside the
            // pattern text.
            return mFrontHalfPatternString.Contains(string.Join("-", segment.Select(c => c.Value)));
        }

        private void FindPositionStrip()
        {
            mNonIsolatedFids = RemoveIsolatedFids(FidSearcher.FidCandidates);
            mPositionStripSegment = SearchHorizontally(mNonIsolatedFids);
            // Reset before the callback so an invalid strip or a passing margin check leaves no
            // message.
            VerifiedSummary = null;
            if (IsValid)
            {
                var errMsg = mDotLocationMarginCheck(this);
                if (errMsg != null) {
                    VerifiedSummary = errMsg;
                }
            }
        }

        private List<FidCandidate> RemoveIsolatedFids(List<FidCandidate> fidCandidates)
        {
            var nonIsolatedFids = new List<FidCandidate>();
            // Isolated dots are those do not have expected distance between themselves and other rows no matter which row they belong. 
            // Those dots will not be added into nonIsolatedFids.
            foreach (var fid in fidCandidates)
            {
                // Two windows two spacings wide, one reaching 1.5 spacings left and one 1.5 right;
                // with spacing 20 and X 100 they are (70, 120) and (80, 130), bounds exclusive.
                var ranges = new (double min, double max)[2]
                {
                    (fid.Center.X - mExpectedFidSpacing * 1.5, fid.Center.X + mExpectedFidSpacing * 0.5),
                    (fid.Center.X - mExpectedFidSpacing * 0.5, fid.Center.X + mExpectedFidSpacing * 1.5),
                };
                for (int i = 0; i < ranges.Length; i++)
                {
                    var range = ranges[i];
                    List<FidCandidate> projFids = fidCandidates.Where(f => f.Center.X > range.min && f.Center.X < range.max).ToList();
                    // The window must hold at least 5 dots (the fid itself included), span half a
                    // spacing in X and 3.5 spacings in Y, and contain a dot 0.5 to 1.91 spacings
                    // from this fid.
                    if (projFids.Count >= MIN_NUM_ROWS &&
                        projFids.Select(f => f.Center.X).Max() - projFids.Select(f => f.Center.X).Min() >= mExpectedFidSpacing * 0.5 &&
                        projFids.Select(f => f.Center.Y).Max() - projFids.Select(f => f.Center.Y).Min() >= mExpectedFidSpacing * 3.5 &&
                        projFids.Any(f => f.Distance(fid) > mExpectedFidSpacing * 0.5 && f.Distance(fid) < mExpectedFidSpacing * 1.91))
                    {
                        nonIsolatedFids.Add(fid);
                        break;
                    }
                }
            }
            return nonIsolatedFids;
        }

        private List<PositionStripRow> SearchHorizontally(List<FidCandidate> fidCandidates)
        {
            List<PositionStripRow> longestSegment = new List<PositionStripRow>();
            if (fidCandidates.Count == 0) return longestSegment;
            // Sweeps a 1.5-spacing-wide window from the leftmost fid; an empty input returns an
            // empty segment.
            double currentX = fidCandidates.Select(f => f.Center.X).Min();
            var maxX = fidCandidates.Select(f => f.Center.X).Max();
            while (currentX <= maxX)
            {
                var potentialFids = fidCandidates
                    .Where(f => f.Center.X >= currentX && f.Center.X < currentX + mExpectedFidSpacing * 1.5)
                    .ToList();
                var potentialRows = FindRowCandidates(potentialFids);

                var segment = FindLongestContinuousStripSegment(potentialRows);
                // Only a strictly longer segment replaces the kept one, so on ties the leftmost
                // window wins.
                if (longestSegment.Count < segment.Count) longestSegment = segment;

                // Jumps to the first fid X beyond half a spacing ahead; the next X is always
                // larger, so the loop ends once none remain.
                var nextFidX = fidCandidates.Select(f => f.Center.X).Where(x => x > currentX + mExpectedFidSpacing * 0.5).ToList();
                // Move 0.5 position X and then re-search all segments
                currentX = nextFidX.Count == 0 ? maxX + 1 : nextFidX.Min();
            }
            return longestSegment;
        }

        /*Try to find all vertical groups. If fids are < 0.5 expectedSpacing apart, they were in the same row
         * Then, for each group, add to rows if there are 2 or less dots*/
        private List<List<FidCandidate>> FindRowCandidates(List<FidCandidate> fidCandidates)
        {
            var rows = new List<List<FidCandidate>>();
            // Sorted by Y so each row is grown greedily from its first, topmost fid.
            var sortedFidCandidates = new Queue<FidCandidate>(fidCandidates.OrderBy(f => f.Center.Y));
            while (sortedFidCandidates.Count > 0)
            {
                var curFid = sortedFidCandidates.Dequeue();
                var row = new List<FidCandidate> { curFid };
                while (sortedFidCandidates.Count > 0)
                {
                    // Membership is measured against the row's first fid, not the last added, so a
                    // row spans under half a spacing in Y.
                    if (sortedFidCandidates.Peek().Center.Y < curFid.Center.Y + mExpectedFidSpacing / 2)
                    {
                        row.Add(sortedFidCandidates.Dequeue());
                    }
                    else break;
                }
                // Groups of three or more dots are dropped entirely rather than split.
                if (row.Count <= 2)
                {
                    rows.Add(row.OrderBy(f => f.Center.X).ToList());
                }
            }
            return rows;
        }

        private List<PositionStripRow> FindLongestContinuousStripSegment(List<List<FidCandidate>> rowCandidates)
        {
            var longestSegment = new List<PositionStripRow>();
            // Fewer candidate rows than MIN_NUM_ROWS can never form a valid strip.
            if (rowCandidates.Count < MIN_NUM_ROWS) return longestSegment;

            var segmentStart = 0;
            // Every row's code is measured from the minimum X of all fids in this window, so rows
            // share one column origin.
            var neighborFids = rowCandidates.SelectMany(r => r).ToList();
            var currentSegment = new List<PositionStripRow> { new PositionStripRow(rowCandidates[0], neighborFids, mExpectedFidSpacing) };
            for (int i = 1; i < rowCandidates.Count; i++)
            {
                currentSegment.Add(new PositionStripRow(rowCandidates[i], neighborFids, mExpectedFidSpacing));
                // Current segment is broken by rows with no fids between; create a new segment from i
                if (rowCandidates[i].First().Center.Y - rowCandidates[i - 1].First().Center.Y > mExpectedFidSpacing * 1.5)
                {
                    // i - segmentStart is the length of the finished segment, so a segment
                    // replaces the kept one only when at least one row longer.
                    if (i - segmentStart > longestSegment.Count)
                        longestSegment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    segmentStart = i;
                    // Row i, already appended, starts the new segment.
                    currentSegment = new List<PositionStripRow> { currentSegment.Last() };
                }
                // Current segment is broken by an incorrect pattern; create a new segment after i
                else if (!IsInPatternFrontHalf(currentSegment))
                {
                    if (i - segmentStart > longestSegment.Count)
                        longestSegment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    // Drops leading rows one at a time, advancing segmentStart so it stays the
                    // index of the first kept row, and stops early once the remainder fits the
                    // pattern.
                    for (int j = 1; j < currentSegment.Count; j++)
                    {
                        segmentStart++;
                        currentSegment.RemoveAt(0);
                        if (IsInPatternFrontHalf(currentSegment)) break;
                    }
                }
                else if (i == rowCandidates.Count - 1 && i + 1 - segmentStart > longestSegment.Count)
                        longestSegment = currentSegment;
            }
            return longestSegment;
        }

        public double? GetFidSpacing(CalibrationStripDewarpCorrected dewarp = null)
        {
            // Same row threshold as IsValid, but without its X-span check.
            if (mPositionStripSegment == null || mPositionStripSegment.Count < MIN_NUM_ROWS)
                return null;

            List<Point> middlePoints;
            if (dewarp == null)
            {
                middlePoints = mPositionStripSegment.SelectMany(s => s.Fids).Select(f => f.Center).ToList();
            }
            else
            {
                middlePoints = mPositionStripSegment.SelectMany(s => s.Fids).Select(f => dewarp.FromCalibrationRawToCalibrationDewarped(f.Center)).ToList();
            }
            // Averages CalculateSpacing over every unordered pair of fid centres, dewarped first
            // when a dewarp is given.
            return middlePoints.Select((f, idx) => middlePoints.Skip(idx + 1).Select(f2 => CalculateSpacing(f, f2))).SelectMany(s => s).Average();
        }

        private double CalculateSpacing(Point fid1, Point fid2)
        {
            var x = Math.Abs(fid1.X - fid2.X);
            var y = Math.Abs(fid1.Y - fid2.Y);
            // Number of spacings between the two fids vertically, rounded.
            var numFids = Math.Round(y / mExpectedFidSpacing);
            var total = Math.Sqrt(x * x + y * y);
            // Dots in different columns are treated as one spacing apart in X: dx 20, dy 40,
            // spacing 20 gives 44.72 / √5 = 20; same column dx 0, dy 60 gives 60 / 3 = 20.
            return x > mExpectedFidSpacing / 2 ? total / Math.Sqrt(1 + numFids * numFids) : total / numFids;
        }

        public bool IsValid
        {
            get
            {
                if (mPositionStripSegment == null) return false;
                if (mPositionStripSegment.Count < MIN_NUM_ROWS) return false;
                var sortedCandidates = mPositionStripSegment.SelectMany(s => s.Fids).Select(f => f.Center.X).OrderBy(x => x).ToList();
                // Requires fids in both columns: an X spread under half a spacing means only one
                // column was found.
                if (sortedCandidates.Last() - sortedCandidates.First() < mExpectedFidSpacing / 2) return false;
                return true;
            }
        }

        public Size Resolution => CalImage.Resolution;

        #region ImageData

        private int[] mImageData;
        public int[] ImageData
        {
            get
            {
                // Built on first access and cached; later reads return the same array.
                if (mImageData == null)
                {
                    CreateImageData();
                }
                return mImageData;
            }
        }

        private class PositionStripRow
        {
            public List<FidCandidate> Fids { get; }
            public int Value { get; }

            public PositionStripRow(List<FidCandidate> fids, List<FidCandidate> neighborRowFids, double expectedFidSpacing)
            {
                Fids = fids;
                var patternMinX = neighborRowFids.Min(c => c.Center.X);
                // With fids from a 1.5-spacing window, offsets round to column 0 or 1, giving 1
                // for the left dot, 2 for the right and 3 for both; minX 100, spacing 20, dots at
                // 101 and 119 give 1 + 2 = 3.
                if (neighborRowFids.Max(c => c.Center.X) - patternMinX > expectedFidSpacing * 1.5)
                    Value = 0;
                else
                    Value = (int)fids.Sum(c => Math.Pow(2, Math.Round((c.Center.X - patternMinX) / expectedFidSpacing)));
            }
        }

        private void CreateImageData()
        {
            var debayeredImage = new CalibrationImageDebayered(CalImage);
            mImageData = debayeredImage.ImageData;
            if (IsValid)
            {
                // Marks the strip centre and lines one expected spacing either side.
                mImageData.AddColumnIndicator(CalImage.Resolution, CenterXInCalibrationRawSpace, Color.Gold);
                mImageData.AddColumnIndicator(CalImage.Resolution, (int)Math.Round(CenterXInCalibrationRawSpace - mExpectedFidSpacing), Color.Orange);
                mImageData.AddColumnIndicator(CalImage.Resolution, (int)Math.Round(CenterXInCalibrationRawSpace + mExpectedFidSpacing), Color.Orange);
            }

            // Lists go from all candidates to non-isolated to the kept segment, each a subset of
            // the one before.
            mImageData.AddFidIndicators(CalImage.Resolution, new List<(List<FidCandidate> fids, Color color)>
            {
                (FidSearcher.FidCandidates, ISOLATED_FID_COLOR),
                (mNonIsolatedFids, ISOLATED_ROW_COLOR),
                (mPositionStripSegment.SelectMany(c => c.Fids).ToList(), VALID_PATTERN_COLOR),
            });
        }

        #endregion

        public static List<(string description, Color color)> GetDotColorLegend()
        {
            return new List<(string description, Color color)>
            {
                (GUIStrings.ValidPattern, VALID_PATTERN_COLOR),
                (GUIStrings.IsolatedRow, ISOLATED_ROW_COLOR),
                (GUIStrings.IsolatedDot, ISOLATED_FID_COLOR),
            };
        }

        /// <summary>
        /// Shows rows found against the minimum required; the count is blank when no segment
        /// exists.
        /// </summary>
        public List<string> DetailDisplays => new List<string>
        {
            string.Format("📏{0}/{1}", mPositionStripSegment?.Count, MIN_NUM_ROWS),
        };

        public string VerifiedSummary { get; private set; }

        public string LogInfo()
        {
            var str = new StringBuilder();
            // Entries are appended with no separator between them.
            str.Append($"# {nameof(mNonIsolatedFids)}: {mNonIsolatedFids.Count}");
            str.Append($"# {nameof(mPositionStripSegment)}: {mPositionStripSegment.Count}");
            str.Append($"{nameof(IsValid)}: {IsValid}");
            str.Append("CalImage: " + CalImage.LogInfo());
            str.Append("FidSearcher: " + FidSearcher.LogInfo());
            return str.ToString();
        }
    }
}
