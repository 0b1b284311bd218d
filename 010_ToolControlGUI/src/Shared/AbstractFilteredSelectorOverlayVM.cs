/*
 * Base for an overlay that lets the user pick one item from a filter list built by the subclass,
 * then reports it through a callback. Any change reported by the filter finishes the overlay at
 * once with its first selected item. The cancel command sets a flag first, so the same finish path
 * reports null instead.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Common;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared
{
	public abstract class AbstractFilteredSelectorOverlayVM : AbstractOverlayVM
	{
		private readonly Action<IScreenObject> mCallback;
		private bool mCancelled;

		public abstract string Title { get; }

		protected abstract ConditionLocations ConditionLocation_CancelCommand { get; }

		public AbstractFilteredSelectorOverlayVM(IDisplayManagerInfo info, Action<IScreenObject> callback)
			: base(info, 0, null)
		{
			mCallback = callback;

			Filter = GetMakeFilter(OnChanged);

			CancelCommand = new AdvancedCommand(Info.ErrorHandlerFactory, ConditionLocation_CancelCommand,
				HandlerType.DisplayOverlay, true)
			{
				CanExecuteDelegate = x => true,
				ExecuteDelegate = x => CancelCommandExecute(),
			};
		}

		protected abstract AbstractComboBoxFilterVM GetMakeFilter(Action changedCallback);

		public AbstractComboBoxFilterVM Filter { get; }

		private void OnChanged()
		{
			var uiItem = Filter.SelectedItems.FirstOrDefault();

			Log.Write($"User Selected {uiItem?.DisplayName} ({uiItem?.Id})");

            OnFinished();
		}

		public ICommand CancelCommand { get; }

		private void CancelCommandExecute()
		{
			mCancelled = true;
			OnFinished();
		}

		/// <summary>
		/// Both the selection and cancel paths end here. The flag decides whether the callback gets
		/// null or the first selected item, which is also null when nothing is selected. The
		/// callback runs before the base finish.
		/// </summary>
		protected override void OnFinished()
		{
			if(mCancelled)
				mCallback?.Invoke(null);
			else
				mCallback?.Invoke(Filter.SelectedItems.FirstOrDefault());
			
			base.OnFinished();
		}
	}
}
