/*
 * Adds a CreateNew overload that takes a location type and a home location id along with the
 * permissions array.
 */
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;

namespace ToolControlGUI.Locations
{
    public interface ILocationChildEditor : IObjectEditorSubUI
    {
        void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions);
    }
}
