/*
 * Holds the disposable listeners used for login scans.
 */
using System;
using System.Collections.Generic;

namespace GuiShared
{
    public interface ILogInScanManager : IDisposable
    {
        List<IDisposable> ListenerList { get; }
    }
}
