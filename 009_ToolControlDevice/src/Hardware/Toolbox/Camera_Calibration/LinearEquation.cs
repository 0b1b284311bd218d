/*
 * Straight line through two points, kept as slope and y-intercept and evaluated at any x.
 */
using System;
using System.Windows;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class LinearEquation
    {
        private double mYIntercept, mSlope;

        public LinearEquation(Point point1, Point point2)
        {
            mSlope = (point2.Y - point1.Y) / (point2.X - point1.X);
            mYIntercept = point1.Y - mSlope * point1.X;
        }

        public double Interpolate(double x)
        {
            return mSlope * x + mYIntercept;
        }

        public int InterpolateAndRound(double x)
        {
            // Math.Round defaults to round-half-to-even, so 2.5 gives 2 and 3.5 gives 4.
            return (int)Math.Round(Interpolate(x));
        }
    }
}
