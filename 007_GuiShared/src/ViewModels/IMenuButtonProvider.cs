/*
 * What a menu button needs: full and short display names and the command run on selection.
 */
using System.Windows.Input;

namespace GuiShared.ViewModels
{
    public interface IMenuButtonProvider
    {
        string DisplayName { get; }
        ICommand SelectCommand { get; }
        string ShortDisplayName { get; }
    }
}
