/*
 * Bottom overlay content: a title, finish and cancel commands, and a Finished event.
 */
using System;
using System.Windows.Input;

namespace ToolControlGUI.Shared
{
    public interface IBottomControlOverlayContent
    {
        string Title { get; }
        ICommand FinishCommand { get; }        
        ICommand CancelCommand { get; }
        event EventHandler Finished;
    }
}
