namespace ToolControlSystem.Wcf
{
    /// <summary>
    /// Time constants shared by the service and its clients.
    /// </summary>
    public static class WcfGeneral
    {
        public const int MillisecondsPerSecond = 1000;
        public const int MillisecondsPerMinute = 60 * MillisecondsPerSecond;
    }
}
