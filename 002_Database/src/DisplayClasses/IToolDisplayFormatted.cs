using ToolControlSystem.Wcf;

namespace Database.DisplayClasses
{
    /// <summary>
    /// A tool display whose primary and details lines are built by ToolDisplayFormatting from its
    /// tool, master tool and location.
    /// </summary>
    public interface IToolDisplayFormatted
    {
        WcfTool ToolInfo { get; }
        WcfMasterTool MasterTool { get; }
        string LocationInfo { get; }
    }
}
