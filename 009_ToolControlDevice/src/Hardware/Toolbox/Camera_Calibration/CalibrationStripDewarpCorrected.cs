/*
 * Builds one-dimensional pixel lookup tables that correct positions along X and Y from the
 * fiducial columns a CalibrationStripFinder detected, and converts points between
 * calibration-image and view coordinates, each either raw or dewarped. ColumnError measures how
 * far each five-fiducial column sits from where even spacing from a reference column would put it.
 * Those errors are blended into per-pixel delta tables, scaled to a target spacing, inverted,
 * centred over the view and sliced to view size. Conversions add the delta for the rounded,
 * clamped coordinate. Raw calibration and raw view coordinates differ only by the offset between
 * the calibration image origin and the view origin.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalibrationStripDewarpCorrected
    {
        /// <summary>
        /// Deviation of one fiducial column from an evenly spaced ideal: ErrorX is a single shift
        /// along X, ErrorsY holds one Y shift per fiducial row, and Idx is the column's position in
        /// the unfiltered strip list.
        /// </summary>
        private class ColumnError
        {
            public double ErrorX;
            public double[] ErrorsY;
            public Point AverageLocation;
            public int Idx;
            public CalStripColumn Column;
            /// <summary>
            /// Reference-column form: every error stays at zero, and only the column, its index and
            /// its mean fiducial position are recorded, which the other constructor measures
            /// against.
            /// </summary>
            public ColumnError(CalStripColumn column, int idx)
            {
                Initialize(column, idx);
                ErrorX = 0;
                ErrorsY = new double[5];
            }
            /// <summary>
            /// The expected distance to the reference is averageFidSpacing times the index gap.
            /// ErrorX is the x component of expected minus measured distance, taken along the line
            /// between the two mean locations. Both this column and the reference are indexed by
            /// row, so each needs at least five fiducials.
            /// </summary>
            public ColumnError(CalStripColumn column, int idx, ColumnError refColumnError, double averageFidSpacing)
            {
                Initialize(column, idx);
                // Pairs fiducials by row index, so fiducial k here is compared with fiducial k of
                // the reference column.
                double avgDistFromRef = column.Fids.Select((f, index) => refColumnError.Column.Fids[index].Distance(f)).Average();
                // Example: spacing 20 px, index gap 3 and a measured mean distance of 58 px give
                // 60 - 58 = +2 px.
                double distErrPredictedRaw = (averageFidSpacing * (idx-refColumnError.Idx)) - avgDistFromRef;
                // Direction from the reference's mean location to this one; for a near-horizontal
                // strip the angle is near zero and its cosine near one, so almost all of the error
                // goes to X.
                double angle = Math.Atan2(AverageLocation.Y - refColumnError.AverageLocation.Y, AverageLocation.X - refColumnError.AverageLocation.X);
                ErrorX = distErrPredictedRaw * Math.Cos(angle);

                double errorDistancePredictedStraightUp = (idx - refColumnError.Idx) * averageFidSpacing;

                ErrorsY = new double[5];
                for (int i = 0; i < 5; i++)
                {
                    // Ideal Y of row i is the reference's first fiducial Y, plus the row spacing
                    // projected by cos(angle), plus the column's expected offset projected by
                    // sin(angle). With angle 0 and spacing 20, row 3 is expected 60 px below that
                    // fiducial; ErrorsY stores expected minus found.
                    double unDewarpedY = i * averageFidSpacing * Math.Cos(angle) + errorDistancePredictedStraightUp * Math.Sin(angle) + refColumnError.Column.Fids.First().Center.Y;
                    ErrorsY[i] = unDewarpedY-Column.Fids[i].Center.Y;
                }
            }

            private void Initialize(CalStripColumn column, int idx)
            {
                Column = column;
                Idx = idx;
                AverageLocation = new Point(column.Fids.Select(f => f.Center.X).Average(), column.Fids.Select(f => f.Center.Y).Average());
            }
        }

        /// <summary>
        /// Top-left of the view in the same frame as Finder.CalImage.Origin; the raw
        /// calibration/view shifts use the difference between the two.
        /// </summary>
        private System.Drawing.Point mViewOrigin;

        /// <summary>
        /// Set by CalculateLookupTables or copied by the override constructor. They stay null when
        /// the instance is built from view tables alone, and the converters test for that to pick
        /// their path.
        /// </summary>
        double[] mCalibrationDewarpedToCalibrationRawX, mCalibrationDewarpedToCalibrationRawY; //units = pixels
        double[] mCalibrationRawToCalibrationDewarpedX, mCalibrationRawToCalibrationDewarpedY; //units = pixels
        /// <summary>
        /// Set only by the constructor that takes view tables, or copied from an override built
        /// that way; CalculateLookupTables leaves them null.
        /// </summary>
        double[] mViewRawToViewDewarpedX, mViewRawToViewDewarpedY; //units = pixels

        /// <summary>
        /// Length ViewWidth when computed here: for each dewarped view column, the delta to add to
        /// reach its raw column.
        /// </summary>
        public double[] ViewDewarpedToViewRawX { get; private set; } //units = pixels
        public double[] ViewDewarpedToViewRawY { get; private set; } //units = pixels
        public int CameraId { get; }
        public CalibrationStripFinder Finder { get; }

        /// <summary>
        /// mViewOrigin must be assigned before CalculateLookupTables, because slicing the tables
        /// maps the view corners into calibration space with it.
        /// </summary>
        public CalibrationStripDewarpCorrected(CalibrationStripFinder finder, double targetFidSpacing, System.Drawing.Point viewOrigin)
        {
            CameraId = finder.CameraId;   
            Finder = finder;
            mViewOrigin = viewOrigin;
            CalculateLookupTables(Finder.CalibrationStripSegment, Finder.FidSpacing, targetFidSpacing);
        }

        /// <summary>
        /// Reuses another instance's tables. Arrays are assigned by reference, so both instances
        /// share the same tables, while Finder and mViewOrigin come from this call.
        /// </summary>
        public CalibrationStripDewarpCorrected(CalibrationStripFinder finder, CalibrationStripDewarpCorrected dewarpOverride, System.Drawing.Point viewOrigin)
        {
            CameraId = finder.CameraId;
            Finder = finder;
            mViewOrigin = viewOrigin;

            mCalibrationDewarpedToCalibrationRawX = dewarpOverride.mCalibrationDewarpedToCalibrationRawX;
            mCalibrationDewarpedToCalibrationRawY = dewarpOverride.mCalibrationDewarpedToCalibrationRawY;
            mCalibrationRawToCalibrationDewarpedX = dewarpOverride.mCalibrationRawToCalibrationDewarpedX;
            mCalibrationRawToCalibrationDewarpedY = dewarpOverride.mCalibrationRawToCalibrationDewarpedY;

            ViewDewarpedToViewRawX = dewarpOverride.ViewDewarpedToViewRawX;
            ViewDewarpedToViewRawY = dewarpOverride.ViewDewarpedToViewRawY;

            mViewRawToViewDewarpedX = dewarpOverride.mViewRawToViewDewarpedX;
            mViewRawToViewDewarpedY = dewarpOverride.mViewRawToViewDewarpedY;
        }

        /// <summary>
        /// Builds from view-space tables only: the raw-to-dewarped view tables are derived by
        /// inversion. Finder and the calibration tables stay null, so conversions use the view
        /// tables directly.
        /// </summary>
        public CalibrationStripDewarpCorrected(int cameraId, double[] viewDewarpedToViewRawX, double[] viewDewarpedToViewRawY, System.Drawing.Point viewOrigin)
        {
            CameraId = cameraId;

            this.mViewOrigin = viewOrigin;
            this.ViewDewarpedToViewRawX = viewDewarpedToViewRawX;
            this.ViewDewarpedToViewRawY = viewDewarpedToViewRawY;
            this.mViewRawToViewDewarpedX = ReverseLookup(ViewDewarpedToViewRawX);
            this.mViewRawToViewDewarpedY = ReverseLookup(ViewDewarpedToViewRawY); 
        }

        

        /// <summary>
        /// Pipeline: compute column errors, then blend them into unscaled per-pixel deltas over the
        /// finder's resolution and scale them to targetFidSpacing. Next, invert them so they are
        /// indexed by dewarped position, centre them over the span the view covers and slice them
        /// to the view. Finally, invert once more for the raw-to-dewarped direction.
        /// </summary>
        private void CalculateLookupTables(List<CalStripColumn> calStrip, double averageFidSpacing, double targetFidSpacing)
        {

            List<ColumnError> columnErrors = CreateColumnErrors(calStrip, averageFidSpacing);

            double[] unscaledDewarpLookupX = CreateUnscaledDewarpLookupX(columnErrors);
            double[] unscaledDewarpLookupY = CreateUnscaledDewarpLookupY(columnErrors);

            double[] scaledDewarpLookupX = ApplyScale(unscaledDewarpLookupX, averageFidSpacing, targetFidSpacing);
            double[] scaledDewarpLookupY = ApplyScale(unscaledDewarpLookupY, averageFidSpacing, targetFidSpacing);

            double[] scaledUndewarpLookupX = ReverseLookup(scaledDewarpLookupX);
            double[] scaledUndewarpLookupY = ReverseLookup(scaledDewarpLookupY);

            // The view corners (0,0) and (ViewWidth-1, ViewHeight-1), in calibration-raw
            // coordinates, bound the index range that Normalize centres and that the slices below
            // copy.
            System.Drawing.Point topLeftCalImageRawPoint = FromViewRawToCalibrationRaw(0, 0);
            System.Drawing.Point bottomRightCalImageRawPoint = FromViewRawToCalibrationRaw(CalibrationConstants.CameraSystem.ViewWidth - 1, CalibrationConstants.CameraSystem.ViewHeight - 1);

            mCalibrationDewarpedToCalibrationRawX = Normalize(scaledUndewarpLookupX, topLeftCalImageRawPoint.X, bottomRightCalImageRawPoint.X);
            ViewDewarpedToViewRawX = new double[CalibrationConstants.CameraSystem.ViewWidth];
            // Copies ViewWidth entries starting at the view's left edge in the calibration table;
            // Array.Copy throws if that span does not fit inside the table.
            Array.Copy(mCalibrationDewarpedToCalibrationRawX, topLeftCalImageRawPoint.X, ViewDewarpedToViewRawX, 0, CalibrationConstants.CameraSystem.ViewWidth);
            mCalibrationDewarpedToCalibrationRawY = Normalize(scaledUndewarpLookupY, topLeftCalImageRawPoint.Y, bottomRightCalImageRawPoint.Y);
            ViewDewarpedToViewRawY = new double[CalibrationConstants.CameraSystem.ViewHeight];
            Array.Copy(mCalibrationDewarpedToCalibrationRawY, topLeftCalImageRawPoint.Y, ViewDewarpedToViewRawY, 0, CalibrationConstants.CameraSystem.ViewHeight);

            // Inverted after normalization so the raw-to-dewarped tables carry the same centring.
            mCalibrationRawToCalibrationDewarpedX = ReverseLookup(mCalibrationDewarpedToCalibrationRawX);
            mCalibrationRawToCalibrationDewarpedY = ReverseLookup(mCalibrationDewarpedToCalibrationRawY);
        }

        private List<ColumnError> CreateColumnErrors(List<CalStripColumn> calStrip, double averageFidSpacing)
        {
            // Keeps only columns with exactly five fiducials but retains each one's original list
            // index, so skipped columns still count toward the expected spacing.
            var filteredColumns = calStrip.Select((c, idx) => new { Col = c, Idx = idx }).Where(c_idx => c_idx.Col.Fids.Count == 5).ToList();
            // The first kept column is the reference; First throws InvalidOperationException when
            // no column has five fiducials. The reference is also measured against itself in the
            // returned list, which gives it an ErrorX of zero.
            ColumnError refColumnError = new ColumnError(filteredColumns.First().Col, filteredColumns.First().Idx);
            return filteredColumns.Select((c_idx) => new ColumnError(c_idx.Col, c_idx.Idx, refColumnError, averageFidSpacing)).ToList();
        }

        private double[] CreateUnscaledDewarpLookupX(List<ColumnError> columnErrors)
        {
            double[] errors = columnErrors.Select(ce => ce.ErrorX).ToArray();
            double[] midpoints = columnErrors.Select(ce => ce.AverageLocation.X).ToArray();
            // Places one error per column at the column's mean X. The blend interpolates only
            // between consecutive entries, so columns need ascending mean X.
            return BlendErrorBetweenMidpoints(errors, midpoints, Finder.Resolution.Width);
        }
        private double[] CreateUnscaledDewarpLookupY(List<ColumnError> columnErrors)
        {
            double[] midpoints = new double[5];
            double[] errors = new double[5];
            for (int i = 0; i < 5; i++)
            {
                // Row i is placed midway between its highest and lowest Y across columns, and its
                // error is the mean of that row's ErrorsY over all columns.
                midpoints[i] = 0.5 * (columnErrors.Select(ce => ce.Column.Fids[i].Center.Y).Max() + columnErrors.Select(ce => ce.Column.Fids[i].Center.Y).Min());
                errors[i] = columnErrors.Select(ce => ce.ErrorsY[i]).Average();
            }
            return BlendErrorBetweenMidpoints(errors, midpoints, Finder.Resolution.Height);
        }

        /// <summary>
        /// Builds a piecewise-linear table of numPoints entries: errors[0] up to the first
        /// midpoint, linear interpolation between consecutive midpoints, and errors[last] from the
        /// last midpoint on. Example: midpoints {10, 30} with errors {2, 4} give 2 for indices
        /// 0-10, 3 at index 20 and 4 from 30 onward.
        /// </summary>
        private double[] BlendErrorBetweenMidpoints(double[] errors, double[] midpoints, int numPoints)
        {
            double[] lookup = new double[numPoints];
            for (int i = 0; i <= midpoints.First(); i++) { lookup[i] = errors.First(); } //initial ramp
            for (int i = 1; i < errors.Count(); i++) //in between points - linear interpolation between ramps
            {
                double prevPointX = midpoints[i - 1];
                double curPointX = midpoints[i];
                double lenBetweenTwoPointsX = curPointX - prevPointX;
                // Clamped to the table, so midpoints outside 0..numPoints-1 only fill the part
                // that exists. percAfterPrevPointX is the weight of the previous error, falling
                // from 1 at prevPointX to 0 at curPointX.
                for (int x = Math.Max(0, (int)Math.Ceiling(prevPointX)); x <= Math.Min(lookup.Length - 1, curPointX); x++)
                {
                    double percAfterPrevPointX = (curPointX - x)/lenBetweenTwoPointsX;
                    lookup[x] = errors[i - 1] * percAfterPrevPointX + errors[i] * (1 - percAfterPrevPointX);
                }
            }
            for (int i = (int)Math.Ceiling(midpoints.Last()); i < numPoints; i++) { lookup[i] = errors.Last();  } //ending ramp
            return lookup;
        }
        /// <summary>
        /// Subtracts the midrange of the values inside the given index range, so those values
        /// become symmetric about zero; entries outside the range shift by the same amount.
        /// Example: values from -3 to 5 give a midrange of 1 and new bounds of -4 and 4.
        /// </summary>
        private double[] Normalize(double[] lookup, int normalizeRangeIdxMin, int nomarlizeRangeIdxMax)
        {
            var lookupValuesOfInterest = lookup.Where((l, idx) => idx >= normalizeRangeIdxMin && idx <= nomarlizeRangeIdxMax).OrderBy(v => v).ToList();
            var midValue = (lookupValuesOfInterest[lookupValuesOfInterest.Count - 1] + lookupValuesOfInterest[0]) / 2.0;
            return lookup.Select(l => l - midValue).ToArray();
        }
        /// <summary>
        /// Adds a term that grows linearly from the table's centre, stretching positions by
        /// targetFidSpacing/averageFidSpacing about index Length/2. Example: 1000 entries, spacing
        /// 20 and target 22 add 0.1 per index, giving -50 at index 0, 0 at 500 and 49.9 at 999.
        /// </summary>
        private double[] ApplyScale(double[] unscaledLookup, double averageFidSpacing, double targetFidSpacing)
        {
            double[] scaledLookup = new double[unscaledLookup.Length];

            //need to scale in the direction away from the center (pivot around center of lookup array)
            for (int i = 0; i < unscaledLookup.Length; i++)
            {
                scaledLookup[i] = unscaledLookup[i] + (i-scaledLookup.Length/2.0) * ((targetFidSpacing/averageFidSpacing)-1);
            }

            return scaledLookup;
        }
        /// <summary>
        /// Inverts a delta table: entry i maps to i + d, so at position i + d the inverse delta is
        /// -d. Entries are trimmed to the span from the first one mapped above 0 to the last one
        /// mapped below Length-1, then BlendErrorBetweenMidpoints fills the table, which needs
        /// increasing mapped positions. Example: d = 2 at index 10 puts -2 at 12, and 12 - 2
        /// returns to 10.
        /// </summary>
        private double[] ReverseLookup(double[] lookupDeltas)
        {
            int numTablePoints = lookupDeltas.Length;

            List<double> reversedLookupDeltas = lookupDeltas.Select(d => -d).ToList();
            List<double> undewarpedX = lookupDeltas.Select((d, idx) => idx + d).ToList();

            int minIdxOfInterest = undewarpedX.FindIndex(p => p > 0);
            int maxIdxOfInterest = undewarpedX.FindLastIndex(p => p < numTablePoints - 1);
            double[] lookupOfInterest = reversedLookupDeltas.Skip(minIdxOfInterest).Take(maxIdxOfInterest - minIdxOfInterest + 1).ToArray();
            double[] undewarpedXOfInterest = undewarpedX.Skip(minIdxOfInterest).Take(maxIdxOfInterest - minIdxOfInterest + 1).ToArray();
            return BlendErrorBetweenMidpoints(lookupOfInterest, undewarpedXOfInterest, numTablePoints);
        }
        /// <summary>
        /// Reads the delta at the point's rounded coordinate, clamped to the table bounds so
        /// off-table points use the edge value, then the int cast truncates the shifted coordinate
        /// toward zero. Example: X = 10.6 reads index 11, and a delta of 2.3 there returns 12.
        /// </summary>
        private Point Translate(Point thePoint, double[] lookupDeltasColumns, double[] lookupDeltasRows)
        {
            int lookupColumnTranslation = Math.Min(Math.Max((int)Math.Round(thePoint.X), 0), lookupDeltasColumns.Length - 1);
            int lookupRowTranslation = Math.Min(Math.Max((int)Math.Round(thePoint.Y), 0), lookupDeltasRows.Length - 1);

            return new Point((int)(thePoint.X + lookupDeltasColumns[lookupColumnTranslation]),
                             (int)(thePoint.Y + lookupDeltasRows[lookupRowTranslation])); 
        }
       
        #region To<>From Calls - Public
       
        /// <summary>
        /// Pure translation that adds the calibration image origin and subtracts the view origin;
        /// it is the inverse of FromViewRawToCalibrationRaw.
        /// </summary>
        public Point FromCalibrationRawToViewRaw(Point thePoint)
        {
            return new Point(thePoint.X + Finder.CalImage.Origin.X - mViewOrigin.X, thePoint.Y + Finder.CalImage.Origin.Y - mViewOrigin.Y);
        }
        public Point FromCalibrationRawToCalibrationDewarped(Point thePoint)
        {
            return Translate(thePoint, mCalibrationRawToCalibrationDewarpedX, mCalibrationRawToCalibrationDewarpedY); 
        }
        public Point FromCalibrationRawToViewDewarped(Point thePoint)
        {
            // Uses whichever table set exists. With calibration tables, it dewarps in calibration
            // space and then shifts into the view; otherwise it shifts first and applies the view
            // tables. This method and FromViewRawToViewDewarped call each other only through
            // opposite branches, so they do not recurse endlessly.
            return (mCalibrationRawToCalibrationDewarpedX != null) ? FromCalibrationRawToViewRaw(FromCalibrationRawToCalibrationDewarped(thePoint)) :
                                                                     FromViewRawToViewDewarped(FromCalibrationRawToViewRaw(thePoint).X, FromCalibrationRawToViewRaw(thePoint).Y);
        }
        public Point FromViewRawToCalibrationRaw(Point thePoint)
        {
            return new Point(thePoint.X - Finder.CalImage.Origin.X + mViewOrigin.X, thePoint.Y - Finder.CalImage.Origin.Y + mViewOrigin.Y);    
        }
        public System.Drawing.Point FromViewRawToCalibrationRaw(int x, int y)
        {
            Point wpfPoint = FromViewRawToCalibrationRaw(new Point(x, y));
            // The int casts truncate toward zero.
            return new System.Drawing.Point((int)wpfPoint.X, (int)wpfPoint.Y);
        }
        public Point FromViewRawToViewDewarped(double x, double y)
        {
            return (mCalibrationRawToCalibrationDewarpedX != null) ? FromCalibrationRawToViewDewarped(FromViewRawToCalibrationRaw(new Point(x, y))) :
                Translate(new Point(x, y), mViewRawToViewDewarpedX, mViewRawToViewDewarpedY);
        }
        public Point FromViewDewarpedToViewRaw(Point thePoint)
        {
            // ViewDewarpedToViewRaw is set by each constructor, so this path does not depend on
            // which table set was built.
            return Translate(thePoint, ViewDewarpedToViewRawX, ViewDewarpedToViewRawY);
        }
        public Point FromViewDewarpedToCalibrationRaw(Point thePoint)
        {
            return FromViewRawToCalibrationRaw(FromViewDewarpedToViewRaw(thePoint));
        }

        // Logging Methods
        public string LogInfo()
        {
            StringBuilder info = new StringBuilder();
            LookupTableLog(mCalibrationRawToCalibrationDewarpedX, nameof(mCalibrationRawToCalibrationDewarpedX), info);
            LookupTableLog(mCalibrationRawToCalibrationDewarpedY, nameof(mCalibrationRawToCalibrationDewarpedY), info);
            LookupTableLog(mCalibrationDewarpedToCalibrationRawX, nameof(mCalibrationDewarpedToCalibrationRawX), info);
            LookupTableLog(mCalibrationDewarpedToCalibrationRawY, nameof(mCalibrationDewarpedToCalibrationRawY), info);
            LookupTableLog(mViewRawToViewDewarpedX, nameof(mViewRawToViewDewarpedX), info);
            LookupTableLog(mViewRawToViewDewarpedY, nameof(mViewRawToViewDewarpedY), info);
            LookupTableLog(ViewDewarpedToViewRawX, nameof(ViewDewarpedToViewRawX), info);
            LookupTableLog(ViewDewarpedToViewRawY, nameof(ViewDewarpedToViewRawY), info);
            return info.ToString();
        }

        private void LookupTableLog(double[] lookup, string name, StringBuilder info)
        {
            // Null tables are skipped, so which entries appear depends on the constructor used.
            if (lookup != null)
            {
                info.AppendLine($"{name}: {string.Join(",", lookup)}");
            }
        }
        #endregion
    }
}
