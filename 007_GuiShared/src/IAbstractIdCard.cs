/*
 * Defines a disposable ID card showing a name, sub-name and extra info; the generic form can also
 * switch its selection.
 */
using System;
using ToolControlSystem.Interfaces;

namespace GuiShared
{
    public interface IAbstractIdCard : IDisposable
    {
        string DisplayName { get; }
        string SubName { get; }
        string AdditionalInfo { get; }
    }

    public interface IAbstractIdCard<T> : IAbstractIdCard
        where T : class
    {
        void ChangeSelection(T newSelection);
    }
}
