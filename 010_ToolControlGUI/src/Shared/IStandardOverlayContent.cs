/*
 * Disposable overlay content: finish and cancel each have a Can flag and a bool-returning request
 * method, plus an event that asks for refreshed info.
 */
using System;

namespace ToolControlGUI.Shared
{
    public interface IStandardOverlayContent : IDisposable
    {
        bool CanFinish { get; }
        bool FinishRequest();
        bool CanCancel { get; }
        bool CancelRequest();

        event Action UpdateInfoRequested;
    }
}
