/*
 * Describes a standard device overlay: instruction text, header content of type T_CONTENT, and
 * commands for finish, cancel, help, QR, diagnostics, settings, advance and keyboard. The
 * non-generic form allows header content of any type.
 */
using System.Windows.Input;

namespace GuiShared.ViewModels
{
    public interface IStandardDeviceOverlay<T_CONTENT>
        where T_CONTENT: class
    {
        string UserInstructions {  get; }

        ICommand FinishCommand { get; }
        ICommand CancelCommand { get; }
        ICommand HelpCommand { get; }
        ICommand QrCommand { get;}
        ICommand DiagnosticsCommand { get; }
        ICommand SettingsCommand { get; }
        ICommand AdvanceCommand { get; }
        ICommand KeyboardCommand { get; }

        T_CONTENT HeaderContent { get; }
    }

    /// <summary>
    /// A standard device overlay whose header content is of any type.
    /// </summary>
    public interface IStandardDeviceOverlay : IStandardDeviceOverlay<object>
    {
    }
}
