namespace ToolControlGUI.Tools
{
    /// <summary>
    /// Which colour of a tool's colour tag a converter shows; the numbers are the converter
    /// parameters used by the views.
    /// </summary>
    public enum ToolColorTagProperty
    {
        General = 1,
        Process = 2,
        Operator = 3,
        Balancer = 4,
        Tracker = 5,
        Planner = 6,
        Preparer = 7,
        Calibration = 8,
        Default = 9
    }
}
