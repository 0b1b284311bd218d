/*
 * Lets controllers register for control of an embedded text display. The display exposes its size
 * in lines and columns, a line-trimming helper, LED colour control, and the characters it uses for
 * arrows and icons.
 */
using System;

namespace GuiShared.Device.Hardware.EmbeddedDisplay
{
    public interface IEmbeddedDisplayManager : IDisposable
    {
        EmbeddedDisplayManager.Registration RegisterForControl(IEmbeddedDisplayController requestor);

        int DisplayLines { get; }
        int DisplayColumns { get; }
        string TrimLineToFit(string line, string endOverrideString = null);

        void UpdateLedState(int ledIndex, EmbeddedLedColors color);

        char UpArrow { get; }
        char DownArrow { get; }
        char LeftArrow { get; }
        char RightArrow { get; }
        char LockIcon { get; }
        char SelectIcon { get; }
        char BlockIcon { get; }
    }
}
