/*
 * Device overlay showing a grid of choice buttons: prompt text, the choice objects, select, up and
 * home commands, optional override and error texts, and the grid's row and column counts.
 */
using System.Windows.Input;
using GuiShared.ViewModels;
using ToolControlOperations;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Interfaces;

namespace ToolControlGUI.Shared.SelectorButtons
{
    public interface IGenericButtonSelector : IStandardDeviceOverlay
    {
        string PromptText { get; }
        ObservableCollectionRange<IScreenObject> Choices { get; }
        ICommand SelectCommand { get; }
        ICommand UpCommand { get; }
        ICommand HomeCommand { get; }
        string OverrideChoicesText { get; }
        string ErrorDisplayMessage { get; }
        int NumButtonRows { get; }
        int NumButtonCols { get; }
    }
}
