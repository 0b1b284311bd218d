namespace ToolControlDevice.Hardware.TorqCheck {
    /// <summary>
    /// One torque target of the wrench, numbered from 1.
    /// </summary>
    public class Target {
        public Target(int targetNumberOneIdx, Units units, decimal torqueValue, int tolerance) {
            TargetNumberOneIdx = targetNumberOneIdx;
            Units = units;
            TorqueValue = torqueValue;
            Tolerance = tolerance;
        }

        public int TargetNumberOneIdx { get; set; }
        public Units Units { get; set; }
        public decimal TorqueValue { get; set; }
        public int Tolerance { get; set; }
    }
}
