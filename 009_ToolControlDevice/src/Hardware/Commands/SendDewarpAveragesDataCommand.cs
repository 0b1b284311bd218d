/*
 * Encodes column and row dewarp tables as one signed byte per entry for the
 * SendDewarpTableAverages command. The constructor demands exactly 1280 columns and 288 rows,
 * passes each table through ConstrainDewarps, then scales and rounds every value into the payload,
 * columns first, 1568 bytes in all. ReportCameraDewarpAveragesDataCommand reads them back with the
 * same scales and these sizes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GuiShared.Device.Hardware;
using GuiShared.Device.Hardware.Commands;
using ToolControlHardware.Communication.Commands;

namespace ToolControlDevice.Hardware.Commands
{
    public class SendDewarpAveragesDataCommand : AbstractCommandProvider
    {
        public const int NUM_COLUMNS = 1280;
        public const int NUM_ROWS = 288;

        /// <summary>
        /// Columns are stored as value times 4 and rows as value times -4, so one step is a quarter
        /// unit and rows flip sign.
        /// </summary>
        public const double DEWARP_SCALE_COLUMN = 4.0;
        public const double DEWARP_SCALE_ROW = -4.0;
        /// <summary>
        /// Signed byte range that every scaled value must fit.
        /// </summary>
        public const double MAX_DEWARP_VALUE = 127;
        public const double MIN_DEWARP_VALUE = -128;

        public SendDewarpAveragesDataCommand(double[] dewarpColumns, double[] dewarpRows, Action<CommandResults> callback = null)
            : base(HardwareCommands.SendDewarpTableAverages, callback, true, 8000)
        {
            // Wrong lengths throw before any payload is built.
            if (dewarpColumns.Length != NUM_COLUMNS)
            {
                throw new ArgumentException("Incorrect number of dewarp columns");
            }

            if (dewarpRows.Length != NUM_ROWS)
            {
                throw new ArgumentException("Incorrect number of dewarp rows");
            }

            var cols = ConstrainDewarps(dewarpColumns, DEWARP_SCALE_COLUMN, MAX_DEWARP_VALUE, MIN_DEWARP_VALUE);
            var rows = ConstrainDewarps(dewarpRows, DEWARP_SCALE_ROW, MAX_DEWARP_VALUE, MIN_DEWARP_VALUE);

            var dewarpPayload = new List<byte>(NUM_COLUMNS + NUM_ROWS);
            // The values are already clamped to -128..127 once scaled, so casting through sbyte to byte stores
            // two's complement. For example, -0.5 becomes -2, stored as 0xFE.
            dewarpPayload.AddRange(cols.Select(n => unchecked((byte)(sbyte)Math.Round(n*DEWARP_SCALE_COLUMN))));
            // Rows use the negative scale: 0.5 becomes -2, stored as 0xFE.
            dewarpPayload.AddRange(rows.Select(n => unchecked((byte)(sbyte)Math.Round(n*DEWARP_SCALE_ROW))));
            mPayload = dewarpPayload.ToArray();
        }

        private double[] ConstrainDewarps(double[] dewarps, double scale, double maxValue, double minValue)
        {
            // Rounds each scaled value, clamps it to -128..127 and divides back, so every result
            // lies on the quarter grid; then bounds it by position, so entry idx may not go below
            // -idx nor above Length - idx - 1. For columns, -1.25 at index 0 becomes 0, and 31.75
            // at index 1279 becomes 0. Those bounds are whole numbers, so the later scaling at the
            // payload step stays exact.
            return dewarps                
                .Select(d => Math.Round(d*scale))
                .Select(d => Math.Max(minValue, d))
                .Select(d => Math.Min(maxValue, d))
                .Select(d => d/scale)
                .Select((d, idx) => Math.Max(d, -idx)) // Ensure dewarp will not pass 0 into drawer image
                .Select((d, idx) => Math.Min(d, dewarps.Length - idx - 1)) 
                .ToArray();
        }
    }
}
