namespace ToolControlGUI.Tools
{
	using System;
	using System.Collections.Generic;
	using System.Windows.Input;
	using GuiShared.ViewModels;
	using ToolControlGUI.Shared;
	using ToolControlSystem.Enums;
	using ToolControlSystem.Wcf;

	/// <summary>
	/// The controller for tool delivery employee select overlay
	/// </summary>
	public class ToolDeliveryEmployeeSelectOverlayVM : AbstractOverlayVM, IStandardDeviceOverlay
	{
		/// <summary>
		/// Receives (recipient, courier) on finish and (null, null) on cancel. It is called after
		/// OnFinished.
		/// </summary>
		Action<WcfEmployee, WcfEmployee> mCallback;
		List<WcfEmployee> mDeliveryRecipients;
		List<WcfEmployee> mToolCouriers;
		WcfEmployee mSelectedRecipient;
		WcfEmployee mSelectedCourier;

		/// <summary>
		/// Constructor of the class
		/// </summary>
		/// <param name="info">Interface to display manager information and commands</param>
		/// <param name="recipients">list of delivery recipients</param>
		/// <param name="couriers">list of tool couriers</param>
		/// <param name="callback">The delegate to be executed after the overlay terminates</param>
		/// <exception cref="System.ArgumentNullException">The display manager interface is null.</exception>
		public ToolDeliveryEmployeeSelectOverlayVM(IDisplayManagerInfo info,
					List<WcfEmployee> recipients,
					List<WcfEmployee> couriers,
					Action<WcfEmployee, WcfEmployee> callback) 
			: base(info, 0, null)
		{
			this.UserInstructions = ToolControlSystem.LocalizedText.GUIStrings.ToolDeliveryEmployeeSelection;
			// The lists are kept as given, not copied.
			this.DeliveryRecipients = recipients;
			this.ToolCouriers = couriers;
			mCallback = callback;
			// Finish is enabled only when both a recipient and a courier are selected.
			this.FinishCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_FinishCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (x) => { return this.SelectedRecipient != null && this.SelectedCourier != null; },
				ExecuteDelegate = (x) => { FinishExecute(); }
			};
			this.CancelCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_CancelCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (x) => { return true; },
				ExecuteDelegate = (x) => { CancelExecute(); }
			};
			// Diagnostics, settings, help, QR, advance and keyboard are always disabled, and
			// executing them does nothing.
			DiagnosticsCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_DiagnosticsCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};

			//not supported:
			SettingsCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_SettingsCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};
			HelpCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_HelpCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};
			QrCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_QrCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};
			AdvanceCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_AdvanceCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};
			KeyboardCommand = new ToolControlGUI.Shared.AdvancedCommand(
				errorHandlerFactory: Info.ErrorHandlerFactory,
				location: ConditionLocations.ToolDeliveryEmployeeSelectOverlayVM_KeyboardCommand,
				handlerTypeOverride: GuiShared.HandlerType.DisplayOverlay)
			{
				CanExecuteDelegate = (_) => { return false; },
				ExecuteDelegate = (_) => {; }
			};
		}

		/// <summary>
		/// the list of delivery recipients
		/// </summary>
		public List<WcfEmployee> DeliveryRecipients
		{
			get { return mDeliveryRecipients; }
			set
			{
				mDeliveryRecipients = value;
				OnPropertyChanged(nameof(DeliveryRecipients));
			}
		}

		/// <summary>
		/// the list of tool couriers
		/// </summary>
		public List<WcfEmployee> ToolCouriers
		{
			get { return mToolCouriers; }
			set
			{
				mToolCouriers = value;
				OnPropertyChanged(nameof(ToolCouriers));
			}
		}

		/// <summary>
		/// the selected recepint
		/// </summary>
		public WcfEmployee SelectedRecipient
		{
			get { return mSelectedRecipient; }
			set
			{
				// Any employee may be assigned; membership in DeliveryRecipients is not checked.
				// The same holds for SelectedCourier.
				mSelectedRecipient = value;
				OnPropertyChanged(nameof(SelectedRecipient));
			}
		}

		/// <summary>
		/// the selected courier
		/// </summary>
		public WcfEmployee SelectedCourier
		{
			get { return mSelectedCourier; }
			set
			{
				mSelectedCourier = value;
				OnPropertyChanged(nameof(SelectedCourier));
			}
		}

		public string UserInstructions { get; }
		public object HeaderContent => null;

		public ICommand FinishCommand { get; }
		/// <summary>
		/// OnFinished runs before the callback, so the overlay's finish handling is done before the
		/// caller acts on the selection.
		/// </summary>
		void FinishExecute()
		{
			this.OnFinished();
			mCallback?.Invoke(this.SelectedRecipient, this.SelectedCourier);
		}

		public ICommand CancelCommand { get; }
		/// <summary>
		/// Cancel reports (null, null); callers must read a null pair as no selection.
		/// </summary>
		void CancelExecute()
		{
			this.OnFinished();
			mCallback?.Invoke(null, null);
		}

		/// <summary>
		/// Displays the help window, not implemented
		/// </summary>
		public ICommand HelpCommand { get; }

		/// <summary>
		/// Displays the autolog (QR) window, not implemented
		/// </summary>
		public ICommand QrCommand { get; }

		/// <summary>
		/// Displays the diagnostics menu, not implemented
		/// </summary>
		public ICommand DiagnosticsCommand { get; }

		/// <summary>
		/// Displays the settings menu, not implemented
		/// </summary>
		public ICommand SettingsCommand { get; }

		/// <summary>
		/// Displays the advance page , not implemented
		/// </summary>
		public ICommand AdvanceCommand { get; }

		/// <summary>
		/// Displays the keyboard , not implemented
		/// </summary>
		public ICommand KeyboardCommand { get; }
	}
}
