/*
 * An ICommand that can also be awaited through ExecuteAsync and checked with a parameterless
 * CanExecute.
 */
using System.Threading.Tasks;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    public interface IAsyncCommand : ICommand
    {
        Task ExecuteAsync(object parameter);
        bool CanExecute();
    }
}
