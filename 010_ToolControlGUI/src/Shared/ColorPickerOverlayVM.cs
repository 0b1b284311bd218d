/*
 * Overlay that offers a fixed palette of fifteen WPF brushes and returns the chosen one, or null
 * on cancel, through a callback. SelectedBrush holds the current choice and gates the select
 * command. Both commands finish the overlay before invoking the callback.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using System.Windows.Media;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	public class ColorPickerOverlayVM : AbstractOverlayVM
	{
		private Brush mSelectedBrush;
		private readonly Action<Brush> mCallback;

		public ColorPickerOverlayVM(IDisplayManagerInfo info, Action<Brush> callback)
			: base(info, 0, null)
		{
			mCallback = callback;

			ColorList = new List<Brush>
			{
				Brushes.Red,
				Brushes.Orange,
				Brushes.Black,
				Brushes.Cyan,
				Brushes.ForestGreen,
				Brushes.Bisque,
				Brushes.DarkGray,
				Brushes.Goldenrod,
				Brushes.MediumSlateBlue,
				Brushes.Purple,
				Brushes.Yellow,
				Brushes.Brown,
				Brushes.HotPink,
				Brushes.Chartreuse,
				Brushes.RoyalBlue
			};

			// Because CanExecute reads SelectedBrush, selecting stays disabled until a brush is
			// set, and setting it back to null disables it again.
			SelectCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorPickerOverlayVM_SelectCommand,
				HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => SelectedBrush != null,
				ExecuteDelegate = x => SelectExecute(),
			};

			CancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocations.ColorPickerOverlayVM_CancelCommand,
				HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelExecute(),
			};

		}

		public string UserPrompt => GUIStrings.SelectNewValue + ": " + GUIStrings.Background;

		public Brush SelectedBrush
		{
			get => mSelectedBrush;
            set
			{
				// There is no equality check, so assigning the same brush again still raises the
				// change notification.
				mSelectedBrush = value;
				OnPropertyChanged(nameof(SelectedBrush));
			}
		}

		public List<Brush> ColorList { get; }

		public ICommand SelectCommand { get; }

		public ICommand CancelCommand { get; }

		/// <summary>
		/// The callback runs after OnFinished, so it sees the overlay already finished; it receives
		/// the stored brush.
		/// </summary>
		private void SelectExecute()
		{
			OnFinished();
			mCallback?.Invoke(mSelectedBrush);
		}

		private void CancelExecute()
		{
			OnFinished();
			mCallback?.Invoke(null);
		}
	}
}
