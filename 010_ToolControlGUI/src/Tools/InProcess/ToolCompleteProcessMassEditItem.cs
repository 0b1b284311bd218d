/*
 * A mass-edit item for completing a process that holds either a tool or a personal tool. Each
 * constructor sets one and leaves the other null, so the sender can tell them apart.
 */
using ToolControlSystem.MassEdit;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools.InProcess
{
    public class ToolCompleteProcessMassEditItem : MassEditItem<int>
    {
        public WcfTool Tool { get; }
        public WcfPersonalTool PersonalTool { get; }

        public ToolCompleteProcessMassEditItem(int homeLocationId, int update, WcfTool tool) : base(homeLocationId, update)
        {
            Tool = tool;
        }

        public ToolCompleteProcessMassEditItem(int homeLocationId, int update, WcfPersonalTool personalTool) : base(homeLocationId, update)
        {
            PersonalTool = personalTool;
        }
    }
}
