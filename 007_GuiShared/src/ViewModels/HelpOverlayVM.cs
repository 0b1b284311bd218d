using System.Windows.Input;
using ToolControlSystem.Enums;

namespace GuiShared.ViewModels
{
    /// <summary>
    /// Shows the help page for a help key over the overlay that asked for it.
    /// </summary>
    public class HelpOverlayVM : AbstractOverlayBaseVM<IDisplayManagerBase>
    {
        public HelpOverlayVM(IDisplayManagerBase info, HelpMenuKey helpKey) : base(info)
        {
            HelpKey = helpKey;
            CancelCommand = info.CommandFactory.Create(x =>
            {
                FinishType = OverlayFinishTypes.UserCancel;
                OnFinished();
            }, ConditionLocations.HelpOverlayVM_CancelCommand);
        }

        public HelpMenuKey HelpKey { get; }

        public ICommand CancelCommand { get; }
    }
}
