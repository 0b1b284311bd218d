/*
 * A job started with Start that reports status text through StatusUpdated and signals when it has
 * Finished.
 */
using System;

namespace ToolControlGUI.Shared
{
    public interface IStatusOverlayProvider
    {
        event Action<string> StatusUpdated;
        event Action Finished;
        void Start();
    }
}
