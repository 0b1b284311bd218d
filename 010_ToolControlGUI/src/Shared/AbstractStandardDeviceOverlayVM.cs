/*
 * Adapts the shared standard-device overlay base to this application's display-manager info. Each
 * button command is rebuilt so that its enabled state comes from an overridable CanExecute method.
 * The base hands each create hook its default action, location and logging flag; only the enabled
 * check is replaced. For example, a subclass shows a working finish button by overriding
 * FinishCommandCanExecute to return true. The non-generic variant fixes the header content type to
 * object.
 */
using System;
using System.Windows.Input;
using GuiShared;
using GuiShared.ViewModels;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Shared
{
	/// <summary>
	/// Passes diagnostics off, cancel on and settings off to the generic constructor, so callers of
	/// this variant cannot change those three flags.
	/// </summary>
	public abstract class AbstractStandardDeviceOverlayVM : AbstractStandardDeviceOverlayVM<object>
	{
		protected AbstractStandardDeviceOverlayVM(string userInstructions, IDisplayManagerInfo info,
			HelpMenuKey helpMenuKey = HelpMenuKey.Undefined, bool supportsQr = false, int inactivityTimeoutSecs = 0,
			bool speakUserInstructions = false, Action<OverlayFinishTypes> onFinishedCallback = null) 
			: base(userInstructions, info, helpMenuKey, supportsQr, inactivityTimeoutSecs, speakUserInstructions, false, true, false, onFinishedCallback)
		{
		}
	}

	/// <summary>
	/// Local override that supplies the local info, but completely defers to "protected" virtuals in this abstract class.
	/// </summary>
	public abstract class AbstractStandardDeviceOverlayVM<T_HEADERCONTENT> : AbstractStandardDeviceOverlayBaseVM<T_HEADERCONTENT, IDisplayManagerInfo>, IStandardDeviceOverlay<T_HEADERCONTENT>
		where T_HEADERCONTENT : class
	{
		/// <summary>
		/// The commands' enabled state is decided by the CanExecute virtuals below; the flags only
		/// set the base's initial state.
		/// </summary>
		protected AbstractStandardDeviceOverlayVM(string userInstructions, IDisplayManagerInfo info,
			HelpMenuKey helpMenuKey = HelpMenuKey.Undefined, bool supportsQr = false, int inactivityTimeoutSecs = 0,
			bool speakUserInstructions = false, bool enableDiagnosticsCommand = false, bool enableCancelCommand = true,
			bool enableSettingsCommand = false, Action<OverlayFinishTypes> onFinishedCallback = null)
			: base(userInstructions, info, helpMenuKey, supportsQr, inactivityTimeoutSecs, speakUserInstructions, enableCancelCommand,
				false, enableDiagnosticsCommand, false, enableSettingsCommand, onFinishedCallback)
		{
		}

		protected override ICommand CancelCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			// defaultCanExecute is not used. The enabled state is read from
			// CancelCommandCanExecute through the delegate whenever the command is queried, so a
			// subclass can change it later instead of fixing it at creation.
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => CancelCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		/// <summary>
		/// Cancel is the only command enabled by default here; override this and return false to
		/// block it.
		/// </summary>
		protected virtual bool CancelCommandCanExecute() => true;

		protected override ICommand FinishCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			// The execute action is the one the base supplied, so overriding only the CanExecute
			// method changes whether finishing is allowed, not what finishing does.
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => FinishCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		/// <summary>
		/// Finish, diagnostics, settings, advance and keyboard all default to disabled, whatever
		/// enable flags the constructor received. A subclass must override the matching method to
		/// turn one on.
		/// </summary>
		protected virtual bool FinishCommandCanExecute() => false;

		protected override ICommand DiagnosticsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			// Same pattern as cancel and finish: the base's logging flag and location are kept,
			// and the enabled check is delegated to the virtual below.
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => DiagnosticsCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		protected virtual bool DiagnosticsCommandCanExecute() => false;

		protected override ICommand SettingsCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => SettingsCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		protected virtual bool SettingsCommandCanExecute() => false;

		/// <summary>
		/// The base's initial state gives no advance flag, so this virtual is the only way to
		/// enable the advance command.
		/// </summary>
		protected override ICommand AdvanceCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => AdvanceCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		protected virtual bool AdvanceCommandCanExecute() => false;

		/// <summary>
		/// The keyboard command follows the same pattern and is likewise disabled unless
		/// KeyboardCommandCanExecute is overridden.
		/// </summary>
		protected override ICommand KeyboardCommandCreate(ConditionLocations defaultLocation, bool defaultWriteToFile, Action defaultExecute, bool defaultCanExecute)
		{
			return new AdvancedCommand(Info.ErrorHandlerFactory, defaultLocation, HandlerType.DisplayOverlay, defaultWriteToFile)
			{
				CanExecuteDelegate = x => KeyboardCommandCanExecute(),
				ExecuteDelegate = x => defaultExecute.Invoke(),
			};
		}

		protected virtual bool KeyboardCommandCanExecute() => false;

		/// <summary>
		/// Explicit interface members forward the interface's command properties to the base
		/// class's properties of the same name, including help and QR, which have no create hook
		/// here.
		/// </summary>
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.FinishCommand => FinishCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.CancelCommand => CancelCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.HelpCommand => HelpCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.QrCommand => QrCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.DiagnosticsCommand => DiagnosticsCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.SettingsCommand => SettingsCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.AdvanceCommand => AdvanceCommand;
		ICommand IStandardDeviceOverlay<T_HEADERCONTENT>.KeyboardCommand => KeyboardCommand;
	}
}
