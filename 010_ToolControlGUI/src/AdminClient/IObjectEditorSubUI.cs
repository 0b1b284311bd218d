/*
 * Editor panel contract: load an object by id or start a new one under a location, each with a
 * permissions array, and raise events for changes and conflicting updates.
 */
using System;

namespace ToolControlGUI.AdminClient
{
    public interface IObjectEditorSubUI : IDisposable
    {
        void ChangeSelection(int id, bool[] permissions);
        void CreateNew(int locationId, bool[] permissions);
        event Action Changed;
        event Action ConflictingUpdate;
    }
}
