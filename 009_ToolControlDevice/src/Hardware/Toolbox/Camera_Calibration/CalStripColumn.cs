/*
 * Encodes one column of strip fids as a bitmask. Each fid sets bit n, where n is its rounded
 * vertical offset, in expected spacings, below the topmost fid of this column and its neighbouring
 * columns. A span under 3.5 spacings gives value 0.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CalStripColumn
    {
        public int Value { get; }
        public List<FidCandidate> Fids { get; }

        public CalStripColumn(List<FidCandidate> fidsInColumn, List<FidCandidate> fidsInNeighboringColumns, double expectedFidSpacing)
        {
            Fids = fidsInColumn;
            var patternMinCenterY = Math.Min(fidsInColumn.Min(c => c.Center.Y), fidsInNeighboringColumns.Min(c => c.Center.Y));
            if (Math.Max(fidsInColumn.Max(c => c.Center.Y), fidsInNeighboringColumns.Max(c => c.Center.Y)) - patternMinCenterY < expectedFidSpacing * 3.5)
            {
                Value = 0;
                return;
            }
            Value = (int)fidsInColumn.Sum(c =>
            {
                // With spacing 10 and the top at y=100, fids at y=100, 121 and 139 round to 0, 2
                // and 4, giving 1+4+16=21.
                return Math.Pow(2, Math.Round((c.Center.Y - patternMinCenterY) / expectedFidSpacing));
            });
        }
    }
}
