/*
 * A disposable sound manager whose nag setting can be turned on or off.
 */
using System;

namespace GuiShared
{
    public interface ISoundManager : IDisposable
    {
        void ChangeNagSetting(bool enabled);
    }
}
