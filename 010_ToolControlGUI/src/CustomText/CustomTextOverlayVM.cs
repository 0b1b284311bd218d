/*
 * Overlay view model for finishing a custom text entry. Its Done command is always enabled and
 * writes the custom text's result, as a string, into DisplayName before it signals that the
 * overlay has finished.
 */
using GuiShared;
using GuiShared.ViewModels;
using System.Windows.Input;
using ToolControlGUI.Shared;
using ToolControlSystem.Enums;

namespace ToolControlGUI.CustomText
{
	public class CustomTextOverlayVM : AbstractOverlayVM
	{
		public CustomTextOverlayVM(IDisplayManagerInfo info, CustomTextVM customText) : base(info)
		{
			CustomText = customText;

			DoneCommand = new AdvancedCommand(Info.ErrorHandlerFactory,
				ConditionLocations.GUI__CUSTOM_TEXT__OVERLAY__DONE, HandlerType.DisplayOverlay_UI)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => Answered()
			};
		}

		public CustomTextVM CustomText { get; }

		public ICommand DoneCommand { get; }

		private void Answered()
		{
			// DisplayName is set before OnFinished, so anything reacting to the finish already
			// sees the updated text.
			CustomText.DisplayName = CustomText.GetResult().ToString();
			OnFinished();
		}
	}
}
