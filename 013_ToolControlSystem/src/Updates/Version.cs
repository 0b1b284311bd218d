using System.Reflection;

namespace ToolControlSystem.Updates
{
    /// <summary>
    /// The version of the running software.
    /// </summary>
    public static class Version
    {
        /// <summary>
        /// The version of the program (entry assembly), or of this library when there is none.
        /// </summary>
        public static string VersionString =>
            (Assembly.GetEntryAssembly() ?? typeof(Version).Assembly).GetName().Version.ToString();
    }
}
