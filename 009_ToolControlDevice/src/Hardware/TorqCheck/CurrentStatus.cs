using System;
using System.Globalization;

namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// One status reply: "#1,torqueResult, currentTorque, result, targetValue, click, _, units,
    /// zeroBasedTarget, mode". TargetNum is one-based.
    /// </summary>
    public class CurrentStatus {
        public string TorqueResult { get; private set; }
        public string CurrentTorque { get; private set; }
        public string Result { get; private set; }
        public string TargetValue { get; private set; }
        public bool Click { get; private set; }
        public Units Units { get; private set; }
        public int TargetNum { get; private set; }
        public Modes Mode { get; private set; }

        /// <summary>
        /// Returns null when the text is not a status reply.
        /// </summary>
        public static CurrentStatus Parse(string response) {
            var parts = response?.Trim().Split(',');
            if (parts == null || parts.Length < 10 || parts[0].Trim() != "#1") {
                return null;
            }
            try {
                return new CurrentStatus {
                    TorqueResult = parts[1].Trim(),
                    CurrentTorque = parts[2].Trim(),
                    Result = parts[3].Trim(),
                    TargetValue = parts[4].Trim(),
                    Click = parts[5].Trim() == "1",
                    Units = (Units)int.Parse(parts[7].Trim(), CultureInfo.InvariantCulture),
                    TargetNum = int.Parse(parts[8].Trim(), CultureInfo.InvariantCulture) + 1,
                    Mode = (Modes)int.Parse(parts[9].Trim(), CultureInfo.InvariantCulture)
                };
            } catch (FormatException) {
                return null;
            }
        }
    }
}
