/*
 * Finds a continuous run of calibration strip columns in one camera image and matches it against
 * the known strip pattern. The constructor runs the whole pipeline. Fid candidates from
 * FidSearcher are first filtered to those with enough column and row neighbours, then grouped by X
 * into columns of 4 or 5 fids. These become CalStripColumn values and are trimmed to the longest
 * run whose values occur in the pattern. The pattern offsets at which that run could start are
 * found next, and IsValid checks how many there are and the image edge margins. The debug image,
 * dot legend and log text are built later from the stored intermediate lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using ToolControlDevice.Hardware.Commands;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripFinder : IFinder
    {
        public static readonly Color ISOLATED_FID_COLOR = Color.Red;
        public static readonly Color INCOMPLETE_COLUMN_COLOR = Color.Orange;
        public static readonly Color ISOLATED_COLUMN_COLOR = Color.Yellow;
        public static readonly Color VALID_PATTERN_COLOR = Color.SpringGreen;
        /// <summary>
        /// A row must hold at least a third of the fids that would fit across the image width at
        /// the expected spacing.
        /// </summary>
        private const double FIDS_PER_ROW_MINIMUM_PERCENT_OF_WIDTH = 0.3333333333333333;
        private const int PIXELS_FROM_EDGE_MAXIMUM = 100;
        /// <summary>
        /// All five bits (1+2+4+8+16) are set, which happens when five fids sit at consecutive
        /// spacings.
        /// </summary>
        private const int FULL_COLUMN_VALUE = 31;
        private const int COLUMN_FIDS_MAXIMUM = 5;
        private const int COLUMN_FIDS_MINIMUM = 4;
        /// <summary>
        /// Pattern offset that, when matched in an image holding the strip start but failing the
        /// left margin, is reported as an upside-down strip.
        /// </summary>
        private const int UPSIDE_DOWN_START_INDEX = 20;
        private const int PATTERN_LENGTH = 64;

        public List<string> DetailDisplays { get; } = new List<string>();

        public CalibrationImage CalImage { get; }
        public int CameraId => CalImage.CameraId;

        public List<CalStripColumn> CalibrationStripSegment { get; private set; }
        public FidSearcher FidSearcher { get; private set; }
        public List<int> PatternIndexCandidates { get; }

        private List<FidCandidate> mNonIsolatedFids;
        private List<List<FidCandidate>> mColumnCandidates;
        private double? mFidSpacing;
        public double FidSpacing
        {
            get
            {
                // Computed once on first read, from the final segment, so it needs the constructor
                // to have finished.
                if (!mFidSpacing.HasValue) { mFidSpacing = FindFidSpacing(); }
                return mFidSpacing.Value;
            }
        }

        private double FindFidSpacing()
        {
            // Needs at least one column of value 31; First throws on an empty list.
            var fullColumnsWithIndex = CalibrationStripSegment.Select((strip, idx) => new { strip, idx }).Where(x => x.strip.Value == FULL_COLUMN_VALUE).ToList();
            var firstFullColumn = fullColumnsWithIndex.First();
            var finalFullColumn = fullColumnsWithIndex.Last();

            // Averages the distance between matching fids of the first and last full columns, then
            // divides by the number of column steps between them. For example, full columns at
            // indexes 2 and 8 with a mean distance of 300 give 50.
            return finalFullColumn.strip.Fids.Select((f, idx) => firstFullColumn.strip.Fids[idx].Distance(f)).Average() / (finalFullColumn.idx - firstFullColumn.idx);
        }

        private readonly bool mContainsStripStart;
        private readonly bool mContainsStripEnd;
        /// <summary>
        /// Pattern values joined with dashes, so a segment can be tested with a plain substring
        /// search.
        /// </summary>
        private readonly string mFullPattern = String.Join("-", CalibrationConstants.CalStrip.Pattern);

        public CalibrationStripFinder(CalibrationImage calImage, double expectedFidSpacing, bool containsStripStart, bool containsStripEnd)
        {
            CalImage = calImage;
            FidSearcher = new FidSearcher(calImage, expectedFidSpacing);
            mContainsStripStart = containsStripStart;
            mContainsStripEnd = containsStripEnd;

            // Order matters: the candidate offsets need the segment, and the validity check reads
            // both.
            CalibrationStripSegment = FindCalibrationStripSegment(expectedFidSpacing);
            PatternIndexCandidates = FindPatternIndexCandidates(CalibrationStripSegment);
            IsValid = IsStripSegmentValid();
        }

        private List<CalStripColumn> FindCalibrationStripSegment(double expectedFidSpacing)
        {
            mNonIsolatedFids = RemoveIsolatedFids(FidSearcher.FidCandidates, expectedFidSpacing);
            mColumnCandidates = FindColumnCandidates(mNonIsolatedFids, expectedFidSpacing);
            return FindLongestContinuousStripSegment(mColumnCandidates, expectedFidSpacing);
        }

        private List<FidCandidate> RemoveIsolatedFids(List<FidCandidate> fidCandidates, double expectedFidSpacing)
        {
            var nonIsolatedFids = new List<FidCandidate>();
            // Width 1280 and spacing 40 fit 32 fids in a row; a third of that truncates to 10.
            int minFidsPerRow = (int)(CalImage.Resolution.Width / expectedFidSpacing * FIDS_PER_ROW_MINIMUM_PERCENT_OF_WIDTH);
            foreach (var fid in fidCandidates)
            {
                // A fid is kept only if at least 4 candidates, counting itself, lie within half a
                // spacing in X and 5 spacings in Y, and at least minFidsPerRow lie within half a
                // spacing in Y. Every fid is compared with all others.
                if (fidCandidates.Where(f => f.Center.X < fid.Center.X + expectedFidSpacing / 2 && f.Center.X > fid.Center.X - expectedFidSpacing / 2 &&
                                            f.Center.Y < fid.Center.Y + 5 * expectedFidSpacing && f.Center.Y > fid.Center.Y - 5 * expectedFidSpacing).Count() >= 4 &&
                    fidCandidates.Where(f => f.Center.Y < fid.Center.Y + expectedFidSpacing / 2 && f.Center.Y > fid.Center.Y - expectedFidSpacing / 2).Count() >= minFidsPerRow)
                {
                    nonIsolatedFids.Add(fid);
                }
            }
            return nonIsolatedFids;
        }

        private List<List<FidCandidate>> FindColumnCandidates(List<FidCandidate> fidCandidates, double expectedFidSpacing)
        {
            var columnCandidates = new List<List<FidCandidate>>();
            // Grouping is greedy in X order. Each group starts at the leftmost unassigned fid and
            // takes every following fid less than half a spacing to its right.
            var sortedFids = new Queue<FidCandidate>(fidCandidates.OrderBy(f => f.Center.X));
            while (sortedFids.Count > 0)
            {
                FidCandidate referencePeek = sortedFids.Dequeue();
                var temp = new List<FidCandidate> { referencePeek };
                while (sortedFids.Count > 0 && sortedFids.Peek().Center.X < referencePeek.Center.X + expectedFidSpacing / 2)
                {
                    temp.Add(sortedFids.Dequeue());
                }
                // Groups with fewer than 4 or more than 5 fids are dropped entirely. Their fids
                // are not offered to any other group.
                if (temp.Count <= COLUMN_FIDS_MAXIMUM && temp.Count >= COLUMN_FIDS_MINIMUM)
                {
                    // Each kept column is sorted top to bottom, so First() is its topmost fid, and
                    // the columns stay in left-to-right order.
                    columnCandidates.Add(temp.OrderBy(f => f.Center.Y).ToList());
                }
            }
            return columnCandidates;
        }

        private List<CalStripColumn> FindLongestContinuousStripSegment(List<List<FidCandidate>> columnCandidates, double expectedFidSpacing)
        {
            var longestSegment = new List<CalStripColumn>();
            // Fewer than two columns gives an empty segment, and every later step handles that as
            // no match.
            if (columnCandidates.Count < 2) { return longestSegment; }
            int giveUpAtIndex = 0;
            // The first column only has column 1 as its neighbour. Later columns use both the
            // previous and the next column when they exist.
            var currentSegment = new List<CalStripColumn>(2) { new CalStripColumn(columnCandidates[0], columnCandidates[1], expectedFidSpacing) };
            for (int k = 1; k < columnCandidates.Count; ++k)
            {
                var colFids = columnCandidates[k - 1].ToList();
                if (k + 1 < columnCandidates.Count())
                {
                    colFids.AddRange(columnCandidates[k + 1]);
                }
                currentSegment.Add(new CalStripColumn(columnCandidates[k], colFids, expectedFidSpacing));

                // A horizontal gap of more than 1.5 spacings between the top fids of adjacent
                // columns ends the run. The run before the gap may be saved, and a new run starts
                // from the column after the gap.
                if (columnCandidates[k].First().Center.X - columnCandidates[k - 1].First().Center.X > expectedFidSpacing * 1.5)
                {
                    // k - giveUpAtIndex counts the columns of the run before the current one;
                    // a run only replaces a strictly longer saved one.
                    if (k - giveUpAtIndex > longestSegment.Count)
                    {
                        longestSegment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    }
                    giveUpAtIndex = k;
                    currentSegment = new List<CalStripColumn> { currentSegment.Last() };
                }
                else if (!IsInPattern(currentSegment))
                {
                    // Once the run's values no longer occur in the pattern, the run without the
                    // new column may be saved. Columns are then dropped from the front until the
                    // rest matches or only one column is left.
                    if (k - giveUpAtIndex > longestSegment.Count)
                    {
                        longestSegment = currentSegment.Take(currentSegment.Count - 1).ToList();
                    }
                    for (int i = currentSegment.Count; i > 1; --i)
                    {
                        giveUpAtIndex++;
                        currentSegment.RemoveAt(0);
                        if (IsInPattern(currentSegment)) { break; }
                    }
                }
                else if (k == columnCandidates.Count - 1 && k - giveUpAtIndex + 1 > longestSegment.Count)
                {
                    //This is the last one
                    longestSegment = currentSegment.ToList();
                }
            }

            return longestSegment;
        }

        private bool IsInPattern(List<CalStripColumn> segment)
        {
            return mFullPattern.Contains(String.Join("-", segment.Select(c => c.Value)));
        }

        private List<int> FindPatternIndexCandidates(List<CalStripColumn> segment)
        {
            if (segment.Count == 0) { return new List<int>(); }

            List<int> stripTechnicalColumnsIdx = Enumerable.Range(0, segment.Count).Where(idx => segment[idx].Value != FULL_COLUMN_VALUE).ToList();
            List<int> fullPatternTechnicalColumnsIdx = Enumerable.Range(0, CalibrationConstants.CalStrip.Pattern.Length).Where(idx => CalibrationConstants.CalStrip.Pattern[idx] != FULL_COLUMN_VALUE).ToList();

            // Starts from every offset at which the whole segment fits inside the pattern.
            List<int> candidateIndexes = Enumerable.Range(0, CalibrationConstants.CalStrip.Pattern.Length - segment.Count + 1).ToList();
            foreach (int sIdx in stripTechnicalColumnsIdx)
            {
                // Each non-full column keeps only the offsets that put it on a pattern position
                // with the same value. For example, value 6 at segment index 1 matching pattern
                // indexes 10 and 25 allows offsets 9 and 24. Full columns place no constraint, so
                // a segment of only full columns keeps every offset.
                var matchSIdxToPattern = fullPatternTechnicalColumnsIdx.Where(pIdx => segment[sIdx].Value == CalibrationConstants.CalStrip.Pattern[pIdx]).Select(pIdx => pIdx - sIdx).ToList();
                candidateIndexes = candidateIndexes.Intersect(matchSIdxToPattern).ToList();
            }

            return candidateIndexes;
        }

        public bool IsValid { get; }

        private string mIsValidResult;
        /// <summary>
        /// Fails with no offsets or with more than two. It also fails when the run is more than 100
        /// pixels from an image edge, unless an offset places it at that end of the pattern.
        /// DetailDisplays collects the readouts, and mIsValidResult is only used in LogInfo.
        /// </summary>
        private bool IsStripSegmentValid()
        {
            DetailDisplays.Clear();
            if (PatternIndexCandidates == null || PatternIndexCandidates.Count == 0 || PatternIndexCandidates.Count > 2)
            {
                mIsValidResult = $"Invalid number of index candidates: {PatternIndexCandidates.Count}";
                DetailDisplays.Add(GUIStrings.NoValidPattern);
                return false;
            }
            DetailDisplays.Add("⌖" + String.Join(",", PatternIndexCandidates ?? new List<int>(0)));

            // Measured at the top fid of the first column. The segment cannot be empty here,
            // because an empty segment yields no offsets.
            double distanceToLeftEdge = CalibrationStripSegment.First().Fids.First().Center.X;
            if (distanceToLeftEdge > PIXELS_FROM_EDGE_MAXIMUM && !PatternIndexCandidates.Contains(0))
            {
                if (mContainsStripStart && PatternIndexCandidates.Contains(UPSIDE_DOWN_START_INDEX))
                {
                    DetailDisplays.Add(GUIStrings.UpsideDownCalStripWarning);
                }
                mIsValidResult = $"Left margin violation: {CalibrationStripSegment.First().Fids.First().Center.X}";
                return false;
            }
            if (PatternIndexCandidates.Contains(0))
            {
                DetailDisplays.Add("🡄" + distanceToLeftEdge.ToString("F1", CultureInfo.InvariantCulture));
            }
            else
            {
                DetailDisplays.Add($"🡄{distanceToLeftEdge.ToString("F1", CultureInfo.InvariantCulture)}/{PIXELS_FROM_EDGE_MAXIMUM}");
            }

            double distanceToRightEdge = CalibrationStripSegment.Last().Fids.First().Center.X;
            // The right check uses the top fid of the last column. It is waived when the run can
            // end exactly at the pattern end, at offset Pattern.Length minus the segment length.
            if (distanceToRightEdge < CalImage.Resolution.Width - PIXELS_FROM_EDGE_MAXIMUM &&
                !PatternIndexCandidates.Contains(CalibrationConstants.CalStrip.Pattern.Length - CalibrationStripSegment.Count))
            {
                // With the strip end in view, a match at offset PATTERN_LENGTH minus the segment
                // length plus one is reported as an upside-down strip.
                if (mContainsStripEnd && PatternIndexCandidates.Contains(PATTERN_LENGTH - CalibrationStripSegment.Count + 1))
                {
                    DetailDisplays.Add(GUIStrings.UpsideDownCalStripWarning);
                }
                mIsValidResult = $"Right margin violation: {CalibrationStripSegment.Last().Fids.First().Center.X}";
                return false;
            }
            if (PatternIndexCandidates.Contains(CalibrationConstants.CalStrip.Pattern.Length - CalibrationStripSegment.Count))
            {
                DetailDisplays.Add("🡆" + distanceToRightEdge.ToString("F1", CultureInfo.InvariantCulture));
            }
            else
            {
                DetailDisplays.Add($"🡆{distanceToRightEdge.ToString("F1", CultureInfo.InvariantCulture)}/{CalImage.Resolution.Width - PIXELS_FROM_EDGE_MAXIMUM}");
            }

            DetailDisplays.Add($"RGB:{CalImage.RedGainAnalog}/{CalImage.GreenGainAnalog}/{CalImage.BlueGainAnalog}");
            return true;
        }

        public int[] ImageData
        {
            get
            {
                // Built on first read, after the constructor has filled the intermediate lists it
                // draws from.
                if (mImageData == null) { CreateImageData(); }
                return mImageData;
            }
            private set { mImageData = value; }
        }
        public Size Resolution => CalImage.Resolution;

        private int[] mImageData;
        private void CreateImageData()
        {
            var debayered = new CalibrationImageDebayered(CalImage);
            ImageData = debayered.ImageData;
            // Each list is a subset of the one before it: all candidates, then non-isolated fids,
            // then column fids, then segment fids. The colours follow GetDotColorLegend.
            ImageData.AddFidIndicators(CalImage.Resolution, new List<(List<FidCandidate> fids, Color color)>{
                (FidSearcher.FidCandidates, ISOLATED_FID_COLOR),
                (mNonIsolatedFids, INCOMPLETE_COLUMN_COLOR),
                (mColumnCandidates.SelectMany(c => c).ToList(), ISOLATED_COLUMN_COLOR),
                (CalibrationStripSegment.SelectMany(c => c.Fids).ToList(), VALID_PATTERN_COLOR),
                });
        }

        public static List<(string, Color)> GetDotColorLegend()
        {
            return new List<(string, Color)>{
                (GUIStrings.ValidPattern, VALID_PATTERN_COLOR),
                (GUIStrings.IsolatedColumn, ISOLATED_COLUMN_COLOR),
                (GUIStrings.IncompleteColumn, INCOMPLETE_COLUMN_COLOR),
                (GUIStrings.IsolatedDot, ISOLATED_FID_COLOR),
                };
        }

        public string VerifiedSummary => null;

        /// <summary>
        /// Concatenates counts, candidate offsets, validity, any failure reason and the image and
        /// searcher logs, without separators.
        /// </summary>
        public string LogInfo()
        {
            var sb = new System.Text.StringBuilder();
            sb.Append($"# {nameof(mNonIsolatedFids)}: {mNonIsolatedFids.Count}");
            sb.Append($"# {nameof(mColumnCandidates)}: {mColumnCandidates.Count}");
            sb.Append($"# {nameof(CalibrationStripSegment)}: {CalibrationStripSegment.Count}");
            sb.Append("PatternIndexCandidates: " + String.Join(",", PatternIndexCandidates));
            sb.Append($"{nameof(IsValid)}: {IsValid}");
            if (mIsValidResult != null)
            {
                sb.Append("mIsValidResult: " + mIsValidResult);
            }
            sb.Append("CalImage: " + CalImage.LogInfo());
            sb.Append("FidSearcher: " + FidSearcher.LogInfo());
            return sb.ToString();
        }
    }
}
