/*
 * Decides whether a tool pocket holds its expected tool, is empty, holds something else, or lacks
 * data, by comparing the color signatures that cameras report for each stored region against the
 * pocket's stored absent and present signatures. FindPocketDetectedState walks the pocket's
 * regions, sums tag counts across regions, and feeds each region's match scores into a
 * PocketScoreData that keeps pixel-weighted sums and per-region minimums.
 * CalculateSignatureMatchScore pairs colors from two signatures greedily by hue, grayness and
 * backing-hue similarity, and turns the unmatched remainder into a 0 to 100 score. PocketScoreData
 * then averages those sums, disqualifies signatures whose weakest large region misses the
 * tolerance threshold, and maps the winning scores to a DetectedState. Every step appends to one
 * shared log builder, which LogInfo exposes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI.Tools.Pockets;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// One instance can score several pockets in turn; nothing here clears the log builder, so
    /// LogInfo returns the text of every call made so far.
    /// </summary>
    public class PocketStateDetection
    {
        /// <summary>
        /// Wrong covers every score pattern that is neither clearly present nor clearly absent, and
        /// also any region that threw while being scored.
        /// </summary>
        public enum DetectedState
        {
            Present = 0,
            Absent,
            Wrong,
            NoData
        };

        private const int MAX_SCORE = 100;
        /// <summary>
        /// Sizes DetectionScore.Present, so a region can hold at most this many present signatures
        /// after its absent one before the scoring loop runs out of slots.
        /// </summary>
        private const int MAX_PRESENT_SCORES = 3;

        /// <summary>
        /// A tag code is attached only when its summed count across regions exceeds this value and
        /// is more than twice the runner-up's count.
        /// </summary>
        public const int MIN_TAG_COUNT = 50;

        private readonly StringBuilder mLogInfo;
        public string LogInfo { get { return mLogInfo.ToString(); } }

        private void AppendLogInfo(string text)
        {
            mLogInfo.AppendLine(text);
        }

        public PocketStateDetection()
            : this(50, 25)
        {

        }

        /// <summary>
        /// The counts only set the log buffer's initial capacity; nothing else reads them.
        /// </summary>
        public PocketStateDetection(int regionCount, int pocketCount)
        {
            // Very rough estimate of typical log length to avoid multiple memory allocations
            mLogInfo = new StringBuilder(regionCount * 700 + (pocketCount + 1) * 200);
        }

        public PocketDetectionData FindPocketDetectedState(
            PocketSignature savedPocketSignature,
            ToolDetectionSummaryData detectionData,
            int numCameras,
            bool enableZoomIdTags,
            out PocketScoreData pocketScore,
            PocketSignatureConstants signatureMatchConstants = null,
            bool verboseLogging = true)
        {
            signatureMatchConstants = signatureMatchConstants ?? PocketSignatureConstants.Default();

            var retval = new PocketDetectionData();

            AppendLogInfo(string.Format("\nPocket: {0}/{1}\n", savedPocketSignature.Cache.PocketID, savedPocketSignature.Cache.PartNumber));
            AppendLogInfo("Tolerance: " + savedPocketSignature.Cache.Tolerance);

            // Created fresh on each call and handed back through the out parameter, so the caller
            // can inspect the sums, minimums and flags behind the returned state.
            pocketScore = new PocketScoreData(savedPocketSignature, numCameras);

            List<TagCandidate> reportedTags = new List<TagCandidate>();
            foreach (var savedRegion in savedPocketSignature.Regions)
            {
                AppendLogInfo(string.Format("Region {0}; nPixels = {1}; camera = {2}", savedRegion.CameraRegionID, savedRegion.NumPixels, savedRegion.CameraNumber));
                // Either collection may be null or may lack this region, which leaves null here;
                // AddRegionScoreToPocketScoreData treats that as missing data and marks the pocket
                // partial.
                var reportedRegionData = detectionData.Signatures?.FirstOrDefault(sig => sig.CameraRegionID == savedRegion.CameraRegionID);
                var reportedTagData = detectionData.TagData?.FirstOrDefault(td => td.CameraRegionId == savedRegion.CameraRegionID);
                if (reportedTagData != null)
                {
                    string logInfo = reportedTagData.LogInfoHex();
                    if (!string.IsNullOrEmpty(logInfo))
                    {
                        AppendLogInfo("Tags " + logInfo);
                    }

                    // Remove tags with count == 0
                    foreach (var reportedTag in reportedTagData.TagCandidates.Where(tagData => tagData.Count > 0))
                    {
                        // Counts for the same code are summed across regions into a copy of the
                        // first candidate, so the reported data keeps its counts for later runs.
                        var existingTag = reportedTags.FirstOrDefault(tc => tc.Code == reportedTag.Code);
                        if (existingTag != null)
                        {
                            existingTag.Count += reportedTag.Count;
                        }
                        else
                        {
                            reportedTags.Add(new TagCandidate { Code = reportedTag.Code, Count = reportedTag.Count });
                        }
                    }
                }

                // A throw while scoring one region marks the whole pocket fatal but still lets the
                // loop go on to the other regions, and sums updated before the throw stay in
                // place; CalculateScoresAndDetectedState then returns Wrong.
                try
                {
                    AddRegionScoreToPocketScoreData(pocketScore, savedRegion, reportedRegionData, signatureMatchConstants, verboseLogging);
                }
                catch (Exception exception)
                {
                    Log.Write(exception);
                    pocketScore.FatalError = true;
                }
            }

            if (reportedTags.Count > 0)
            {
                if (enableZoomIdTags)
                {
                    var tagsByCountDescending
                        = reportedTags.OrderByDescending(tc => tc.Count).ToList();

                    // Example: summed counts 80 and 30 attach the top code, because 80 > 50 and 80
                    // > 60; counts 80 and 45 attach nothing, because 80 is not above 90.
                    if (tagsByCountDescending[0].Count > MIN_TAG_COUNT
                        && (tagsByCountDescending.Count == 1 || tagsByCountDescending[0].Count > (tagsByCountDescending[1].Count * 2)))
                    {
                        retval.ColorTag = tagsByCountDescending[0].Code;
                    }
                }
                else
                {
                    AppendLogInfo("WARNING : ZoomID not enabled, tag data not attached");
                }
            }

            // Must run after every region has been added, because it averages the finished sums
            // and fills AbsentScore, PresentScore and the disqualified flags that the summary
            // below logs.
            var overallState = pocketScore.CalculateScoresAndDetectedState();
            LogPocketScoreSummary(pocketScore);

            // A Wrong result where no camera saw more than one region, while some camera index has
            // several stored regions, is downgraded to NoData. The loop maps 0-based i to the
            // 1-based CameraNumber.
            if (overallState == DetectedState.Wrong && !pocketScore.FatalError)
            {
                var anyMultiViews = pocketScore.ViewedRegions.Any(r => r > 1);
                if (!anyMultiViews)
                {
                    bool foundMultiViewTag = false;
                    for (int i = 0; i < pocketScore.ViewedRegions.Length; i++)
                    {
                        var matchingRegions = savedPocketSignature.Regions.Count(r => r.CameraNumber == i + 1);
                        if (matchingRegions > 1)
                        {
                            foundMultiViewTag = true;
                        }
                    }

                    // Example: ViewedRegions is {1, 0}, but camera 1 stores three regions, so two
                    // of them went unscored and the Wrong verdict becomes NoData.
                    if (foundMultiViewTag)
                    {
                        overallState = DetectedState.NoData;
                    }
                }
            }

            retval.State = overallState;
            // Partial is set whenever any region was missing or reported as partial, independent
            // of the state chosen.
            retval.Partial = pocketScore.Partial;

            AppendLogInfo(retval.LogInfo());

            return retval;
        }

        private void LogPocketScoreSummary(PocketScoreData pocketScore)
        {
            // Zero pixels means no region was scored, which is also the case where the state is
            // NoData, so there are no scores to log.
            if (pocketScore.TotalDetectedPixels == 0)
            {
                AppendLogInfo("No detected pixels");
                return;
            }

            AppendLogInfo(string.Format("Detected pixels = {0}", pocketScore.TotalDetectedPixels));

            for (int i = 0; i < pocketScore.DisqualifiedPresentScores.Length; i++)
            {
                if (pocketScore.DisqualifiedPresentScores[i])
                {
                    AppendLogInfo(string.Format("Present {0} disqualified", i));
                }
            }
            AppendLogInfo(string.Format("Absent {0} Max present/index = {1}/{2}", pocketScore.AbsentScore, pocketScore.PresentScore, pocketScore.BestPresentScoreIndex));
        }

        private void AddRegionScoreToPocketScoreData(PocketScoreData pocketScore,
            RegionSignature savedRegionSignature, SignatureData reportedRegionScore,
            PocketSignatureConstants signatureMatchConstants, bool verboseLogging = true)
        {
            // A missing or partial region adds nothing, neither pixels nor a view count nor a
            // minimum, so the verdict rests on the remaining regions.
            if (reportedRegionScore == null)
            {
                AppendLogInfo("No data");
                pocketScore.Partial = true;
                return;
            }

            if (reportedRegionScore.Partial)
            {
                AppendLogInfo("Partial ROI");
                pocketScore.Partial = true;
                return;
            }

            var storedPresentCount = savedRegionSignature.StoredPresentSignatureCount();

            // CameraNumber is 1-based and must lie in 1..numCameras for this index to be valid.
            pocketScore.ViewedRegions[savedRegionSignature.CameraNumber - 1] += 1;

            var regionScore = CalculateRegionScore(savedRegionSignature, reportedRegionScore, signatureMatchConstants, verboseLogging);
            // Only regions larger than a quarter of the average region size can pull the minimums
            // down, so a poor match in a tiny region cannot disqualify a signature; every scored
            // region still counts in the weighted sums below.
            if (savedRegionSignature.NumPixels > pocketScore.MinDisqualifyingRegionPixelCount)
            {
                pocketScore.MinAbsentScore = Math.Min(pocketScore.MinAbsentScore, regionScore.Absent);
                for (int i = 0; i < storedPresentCount; ++i)
                {
                    pocketScore.MinPresentScores[i] = Math.Min(pocketScore.MinPresentScores[i], regionScore.Present[i]);
                }
            }

            pocketScore.TotalDetectedPixels += savedRegionSignature.NumPixels;
            // Example: a 200-pixel region scoring 90 and a 100-pixel region scoring 60 add 18000
            // and 6000, which PocketScoreData later divides by 300 to get an average of 80.
            pocketScore.WeightedAbsentScore += regionScore.Absent * savedRegionSignature.NumPixels;
            for (int i = 0; i < storedPresentCount; ++i)
            {
                pocketScore.WeightedPresentScores[i] += regionScore.Present[i] * savedRegionSignature.NumPixels;
            }
        }

        private DetectionScore CalculateRegionScore(RegionSignature savedRegionSig, SignatureData reportedSig, PocketSignatureConstants signatureMatchConstants, bool verboseLogging = true)
        {
            var retval = new DetectionScore();

            // When every reported color has zero percent, the region keeps Absent 0 and all
            // Present 0, yet the caller still counts its pixels, so those zeros weigh into the
            // averages.
            if (!reportedSig.Colors.Any(c => c.Percent != 0))
            {
                AppendLogInfo("No region data");
                return retval;
            }

            // Look for backing color
            var colors = savedRegionSig.StoredSignatures[0].Colors;

            // Takes the hue of the absent signature's largest color that falls inside the
            // configured backing range, and uses the configured default when no color falls in
            // range.
            int backingHue 
                = colors.Where(c => signatureMatchConstants.BackingHueMin <= c.Hue && c.Hue <= signatureMatchConstants.BackingHueMax)
                    .OrderByDescending(c => c.Percent).FirstOrDefault()?.Hue
                ?? signatureMatchConstants.BackingHueDefault;

            // Absent score
            retval.Absent = CalculateSignatureMatchScore(colors, reportedSig.Colors, backingHue, signatureMatchConstants.Absent);

            // Present scores
            {
                int cur = 0;
                // Stored signature 1 goes to Present[0], signature 2 to Present[1], and so on;
                // entry 0 is always the absent signature.
                for (int i = 1; i < savedRegionSig.StoredSignatures.Count; ++i)
                {
                    retval.Present[cur++] = CalculateSignatureMatchScore(savedRegionSig.StoredSignatures[i].Colors, reportedSig.Colors, backingHue, signatureMatchConstants.Present);
                }
            }

            // The verbose log lists every color of the reported and stored signatures; otherwise
            // only the resulting scores are logged.
            if (verboseLogging)
            {
                AppendLogInfo(LogSignatures(savedRegionSig, reportedSig, retval));
            }
            else
            {
                AppendLogInfo(retval.LogInfo());
            }

            return retval;
        }

        /// <summary>
        /// A candidate pairing of one color from each signature, with each color's index into its
        /// side's scratch list, so that a chosen match can draw down the remaining share of both
        /// colors.
        /// </summary>
        private class ColorMatches
        {
            public ColorData ColorA;
            public int IndexA;
            public ColorData ColorB;
            public int IndexB;
            public double HueFactor;
            public double GrayFactor;
            public double BackingFactor;
            public double MaxMatchFactor;

            public ColorMatches(ColorData colorA, int indexA, ColorData colorB, int indexB, double hueFactor, double grayFactor, double backingFactor)
            {
                ColorA = colorA;
                IndexA = indexA;
                ColorB = colorB;
                IndexB = indexB;
                HueFactor = hueFactor;
                GrayFactor = grayFactor;
                BackingFactor = backingFactor;
                // The pair is judged by its strongest kind of similarity alone.
                MaxMatchFactor = (new[] { HueFactor, GrayFactor, BackingFactor }).Max();
            }
        }

        /// <summary>
        /// Returns 0 to 100, where 100 means every color share on both sides was matched; with no
        /// colors on either side nothing is left over and the score is 100.
        /// </summary>
        private int CalculateSignatureMatchScore(List<ColorData> sigA, List<ColorData> sigB, int backingHue, SignatureConstants constants)
        {
            var colorsA = sigA.Where(c => c.Percent > 0).ToList();
            var colorsB = sigB.Where(c => c.Percent > 0).ToList();
            var sumA = colorsA.Sum(c => c.Percent);
            var sumB = colorsB.Sum(c => c.Percent);

            List<double> scratchColorsA;
            List<double> scratchColorsB;

            // Example: A sums to 80 and B to 40. Absolute mode divides both by 80, so B's shares
            // total 0.5 and at least 0.5 of A stays unmatched, capping the score at 50. Relative
            // mode makes each side total 1, which ignores the difference in coverage.
            if (constants.AbsoluteNormalization)
            {
                var maxSum = Math.Max(sumA, sumB);
                scratchColorsA =
                    maxSum > 0
                    ? colorsA.Select(c => (((double)c.Percent) / maxSum)).ToList()
                    : colorsA.Select(c => 0d).ToList();
                scratchColorsB =
                    maxSum > 0
                    ? colorsB.Select(c => (((double) c.Percent) / maxSum)).ToList()
                    : colorsB.Select(c => 0d).ToList();

            }
            else
            {

                scratchColorsA =
                    sumA > 0
                    ? colorsA.Select(c => ((double)c.Percent) / sumA).ToList()
                    : colorsA.Select(c => 0d).ToList();
                scratchColorsB =
                    sumB > 0
                    ? colorsB.Select(c => ((double)c.Percent) / sumB).ToList()
                    : colorsB.Select(c => 0d).ToList();
            }

            var allSimilarColors = new List<ColorMatches>();

            // Calculate Similarity Factors of each combination
            for (int i = 0; i < colorsA.Count; ++i)
            {
                for (int j = 0; j < colorsB.Count; ++j)
                {
                    // Example: with HueZeroPoint 10, a hue gap of 5 gives 1 - 0.25 = 0.75, and a
                    // gap of 10 or more gives 0.
                    var hueFactor = CalculateFactor(HueDifference(colorsA[i].Hue, colorsB[j].Hue), constants.HueZeroPoint);
                    // A color rates high when its intensity is close to 256 or its saturation is
                    // close to 0; the pair takes the smaller of the two colors' ratings, so both
                    // colors must qualify.
                    var grayFactor = Math.Min(
                        Math.Max(
                            CalculateFactor(256 - colorsA[i].Intensity, constants.IntensityZeroPoint),
                            CalculateFactor(colorsA[i].Saturation, constants.SaturationZeroPoint)),
                        Math.Max(
                            CalculateFactor(256 - colorsB[j].Intensity, constants.IntensityZeroPoint),
                            CalculateFactor(colorsB[j].Saturation, constants.SaturationZeroPoint)));    // for gray penalty, penalty is symmetric while factor is others to make disimilar more penalized.

                    double backingFactor = 0;
                    // Using power 5 keeps each backing factor near 1 until the hue gap nears the
                    // zero point. The pair scores high when both colors lie near the backing hue,
                    // or when both lie far from it.
                    if (constants.BackingZeroPoint > 0)
                    {
                        var backingFactorA = CalculateFactor(Math.Abs(backingHue - colorsA[i].Hue), constants.BackingZeroPoint, 5);
                        var backingFactorB = CalculateFactor(Math.Abs(backingHue - colorsB[j].Hue), constants.BackingZeroPoint, 5);
                        backingFactor = Math.Max(
                            Math.Min(backingFactorA, backingFactorB),
                            Math.Min(1 - backingFactorA, 1 - backingFactorB));
                    }

                    var colorMatch = new ColorMatches(colorsA[i], i, colorsB[j], j, hueFactor, grayFactor, backingFactor);
                    // Pairs with no similarity of any kind are dropped, so they never consume
                    // shares.
                    if (colorMatch.MaxMatchFactor > 0)
                    {
                        allSimilarColors.Add(colorMatch);
                    }
                }
            }

            // Find best matches among the similar colors
            for (int i = 0; i < allSimilarColors.Count; i++)
            {
                double max = 0, colorSum = 0;
                var matchingIndex = i;
                for (int j = i; j < allSimilarColors.Count; j++)
                {
                    if (allSimilarColors[j].MaxMatchFactor > max)
                    {
                        matchingIndex = j;
                        max = allSimilarColors[j].MaxMatchFactor;
                        colorSum = (new[] { scratchColorsA[allSimilarColors[j].IndexA], scratchColorsB[allSimilarColors[j].IndexB] }).Min();
                    }
                    else if (allSimilarColors[j].MaxMatchFactor == max)   // using the greatest overlapping colors in case of multiple greatest Similarity Factors;
                    {
                        if ((new[] { scratchColorsA[allSimilarColors[j].IndexA], scratchColorsB[allSimilarColors[j].IndexB] }).Min() > colorSum)
                        {
                            matchingIndex = j;
                            colorSum = (new[] { scratchColorsA[allSimilarColors[j].IndexA], scratchColorsB[allSimilarColors[j].IndexB] }).Min();
                        }
                    }
                }
                // The swap keeps unplaced pairs at positions i+1 onward, so each pair is applied
                // at most once.
                var bestMatch = allSimilarColors[matchingIndex];
                allSimilarColors[matchingIndex] = allSimilarColors[i];
                allSimilarColors[i] = bestMatch;

                // The amount taken is at most the smaller remaining share, so the shares never go
                // negative. Example: shares 0.6 and 1.0 with factor 0.5 each lose 0.3, leaving 0.3
                // and 0.7.
                var combinedFactor = (new[] { scratchColorsA[allSimilarColors[i].IndexA], scratchColorsB[allSimilarColors[i].IndexB] }).Min() * allSimilarColors[i].MaxMatchFactor;
                scratchColorsA[allSimilarColors[i].IndexA] -= combinedFactor;
                scratchColorsB[allSimilarColors[i].IndexB] -= combinedFactor;
            }

            // Apply backing penalty to unmatched stats
            if (constants.BackingPenaltyZeroPoint > 0)
            {
                void ApplyBackingPenalty(List<ColorData> colors, List<double> scratch)
                {
                    for (int i = 0; i < colors.Count; i++)
                    {
                        var backingPenalty
                            = CalculateFactor(
                                HueDifference(colors[i].Hue, backingHue),
                                constants.BackingPenaltyZeroPoint,
                                2);

                        // Example: a penalty of 1 doubles a leftover share of 0.2 to 0.4, while a
                        // color far from the backing hue gets a penalty of 0 and keeps 0.2.
                        scratch[i] += backingPenalty * scratch[i];
                    }
                }
                ApplyBackingPenalty(colorsA, scratchColorsA);
                ApplyBackingPenalty(colorsB, scratchColorsB);
            }

            double scoreA = scratchColorsA.Sum(c => c);
            double scoreB = scratchColorsB.Sum(c => c);

            // The side with the larger leftover decides the result, and the cast truncates.
            // Example: leftovers 0.23 and 0.1 give (1 - 0.23) * 100 = 77; leftovers above 1 clamp
            // to 0.
            return (int)(Math.Max(0, 1 - Math.Max(scoreA, scoreB)) * MAX_SCORE);
        }

        /// <summary>
        /// Returns 1 at zero delta, falling to 0 at the zero point, and 0 whenever zeroPoint is 0
        /// or less. Example: delta 5, zero point 10, power 2 gives 0.75, and delta 15 clamps from
        /// -1.25 to 0.
        /// </summary>
        internal static double CalculateFactor(int deltaFromIdeal, double zeroPoint, int power = 2)
        {
            if (zeroPoint <= 0) return 0;

            var difference = deltaFromIdeal / zeroPoint;
            var factor = 1 - Math.Pow(difference, power);
            var retval = ClampFactor(factor);
            return retval;
        }

        internal static double ClampFactor(double factor)
        {
            return Math.Max(0, Math.Min(1, factor));
        }

        /// <summary>
        /// Hues repeat every 128 units, so the returned gap is never more than 64. Example: hues
        /// 100 and 10 differ by 90, which wraps to 38.
        /// </summary>
        internal static int HueDifference(int hue1, int hue2)
        {
            int difference = Math.Abs(hue1 - hue2);
            // Hue is continuous on boundaries
            // i.e., hue = 0 means the same thing hue = 128, so hue = 120 is very close to hue = 0
            if (difference > 64)
            {
                difference = 128 - difference;
            }

            return difference;
        }

        /// <summary>
        /// Lists each color as percent, hue, saturation, intensity, with the first stored signature
        /// labeled with the absent score and later ones with Present[i - 1].
        /// </summary>
        private string LogSignatures(RegionSignature savedRegionSignature, SignatureData reportedSignature, DetectionScore score)
        {
            var result = new StringBuilder();
            result.Append("Cur sig(P,H,S,I):");
            result.Append(string.Join("; ", reportedSignature.Colors.Select(c => string.Format("{0},{1},{2},{3}", c.Percent, c.Hue, c.Saturation, c.Intensity))));
            for (int i = 0; i < savedRegionSignature.StoredSignatures.Count; ++i)
            {
                if (i == 0)
                {
                    result.Append(string.Format("\nAbsent = {0}; Sig:", score.Absent));
                }
                else
                {
                    result.Append(string.Format("\nPresent = {0}; Sig:", score.Present[i - 1]));
                }
                result.Append(string.Join("; ", savedRegionSignature.StoredSignatures[i].Colors.Select(c => string.Format("{0},{1},{2},{3}", c.Percent, c.Hue, c.Saturation, c.Intensity))));
            }
            return result.ToString();
        }

        /// <summary>
        /// Scores of one region against its stored signatures; unused Present slots stay 0.
        /// </summary>
        public class DetectionScore
        {
            public int Absent;
            public int[] Present = new int[MAX_PRESENT_SCORES];


            public string LogInfo()
            {
                return string.Format("Absent = {0}; Present = {1}", Absent, string.Join(",", Present));
            }
        }

        /// <summary>
        /// Collects per-region results for one pocket; the fields are written by
        /// AddRegionScoreToPocketScoreData and then read by CalculateScoresAndDetectedState.
        /// </summary>
        public class PocketScoreData
        {
            private const int MAX_SCORE = 100;
            private const int MIN_SCORE_DIFFERENCE = 5;

            public int TotalDetectedPixels;

            /// <summary>
            /// A quarter of the average stored region size; only regions larger than this update
            /// the Min scores.
            /// </summary>
            public int MinDisqualifyingRegionPixelCount;

            public int AbsentScore;
            public int PresentScore;
            public int BestPresentScoreIndex;

            public int MinAbsentScore;
            public int WeightedAbsentScore;

            public int[] MinPresentScores;
            public int[] WeightedPresentScores;

            public int[] ViewedRegions;
            public bool[] DisqualifiedPresentScores;

            /// <summary>
            /// Kept on the legacy scale, and used both for the disqualifying threshold of 100 - 2 *
            /// Tolerance and for the closeness check in ScoresToDetectedState.
            /// </summary>
            public int Tolerance;
            public bool FatalError;
            public bool Partial;    // At least one region is partial (i.e. tool just arrived or was just removed)

            public PocketScoreData(PocketSignature pocket, int numCameras)
            {
                FatalError = false;
                TotalDetectedPixels = 0;
                AbsentScore = 0;
                PresentScore = 0;
                BestPresentScoreIndex = 0;
                Partial = false;

                var presentScores = pocket.GetNumStoredPresentSignatures();
                // Integer division happens before the scaling, and at least one region is needed.
                // Example: regions of 100, 150 and 205 pixels average 151, and 0.25 * 151 rounds
                // to 38.
                MinDisqualifyingRegionPixelCount
                    = (int)Math.Round(0.25 * (pocket.Regions.Sum(r => r.NumPixels) / pocket.Regions.Count));
                
                MinAbsentScore = MAX_SCORE;
                MinPresentScores = new int[presentScores];
                WeightedAbsentScore = 0;
                for (int i = 0; i < MinPresentScores.Length; ++i)
                {
                    MinPresentScores[i] = MAX_SCORE;
                }
                WeightedPresentScores = new int[presentScores];
                DisqualifiedPresentScores = new bool[presentScores];

                ViewedRegions = new int[numCameras];

                Tolerance = ConvertModernToleranceToLegacyTolerance(pocket.Cache.Tolerance);
            }

            private int ConvertModernToleranceToLegacyTolerance(int modernTolerance)
            {
                // Example: a modern tolerance of 5 becomes 35 on the legacy scale.
                var legacyTolerance  = modernTolerance * 2 + 25;

                return legacyTolerance;
            }

            /// <summary>
            /// A fatal error wins over everything, then a lack of scored pixels gives NoData, and
            /// only then are the averages computed.
            /// </summary>
            public DetectedState CalculateScoresAndDetectedState()
            {
                if (FatalError)
                {
                    return DetectedState.Wrong;
                }

                if (TotalDetectedPixels == 0)
                {
                    return DetectedState.NoData;
                }

                // All must match
                if (MinAbsentScore > (MAX_SCORE - Tolerance * 2))
                {
                    AbsentScore = (int)Math.Round(((double)WeightedAbsentScore) / TotalDetectedPixels);
                }
                else
                {
                    AbsentScore = 0;
                }

                var maxPresent = 0;
                // Picks the present signature with the largest weighted sum among those not
                // disqualified; when all are disqualified or zero, PresentScore becomes 0 and the
                // index keeps its earlier value.
                for (int i = 0; i < WeightedPresentScores.Length; ++i)
                {
                    if (MinPresentScores[i] > (MAX_SCORE - Tolerance * 2))
                    {
                        if (WeightedPresentScores[i] > maxPresent)
                        {
                            maxPresent = WeightedPresentScores[i];
                            BestPresentScoreIndex = i;
                        }
                    }
                    else
                    {
                        DisqualifiedPresentScores[i] = true;
                    }
                }
                PresentScore = (int)Math.Round(((double)maxPresent) / TotalDetectedPixels);

                return ScoresToDetectedState();
            }

            /// <summary>
            /// Example, with Tolerance 35: Present 80 against Absent 20 gives Present, since 80
            /// &gt; 25 and 100 - 80 &lt; 35. Present 60 against Absent 58 gives Wrong, since the
            /// gap is under 5.
            /// </summary>
            private DetectedState ScoresToDetectedState()
            {
                if (PresentScore > AbsentScore + MIN_SCORE_DIFFERENCE)
                {
                    if (MAX_SCORE - PresentScore < Tolerance)
                    {
                        return DetectedState.Present;       // 1) present
                    }
                }
                else if (AbsentScore >= PresentScore + MIN_SCORE_DIFFERENCE)
                {
                    // A clear lead for absent still gives Wrong unless the absent score itself is
                    // within tolerance of 100.
                    if (MAX_SCORE - AbsentScore < Tolerance)
                    {
                        return DetectedState.Absent;         // 0) absent
                    }
                }
                {
                    return DetectedState.Wrong;       // 2) any case other than cases 0 and 1
                }
            }
        }

        public class PocketDetectionData
        {
            /// <summary>
            /// A result is NoData until FindPocketDetectedState assigns the computed state.
            /// </summary>
            public DetectedState State = DetectedState.NoData;
            public bool Partial;

            public int? ColorTag;                   // Set by FindPocketDetectedState when ZoomID tags are enabled

            /// <summary>
            /// The tag code is shown in hexadecimal and is left out when no tag was attached.
            /// </summary>
            public string LogInfo()
            {
                return String.Format("Toolstate = {0} {1} {2}",
                    State,
                    ColorTag.HasValue ? ColorTag.Value.ToString("X") : String.Empty,
                    Partial ? " (Partial)" : String.Empty);
            }
        }

    }
}
