using System.Collections.Generic;
using ToolControlSystem.DisplayClasses;

namespace Database.DisplayClasses
{
    /// <summary>
    /// A row where the viewer picks the profile held at one location; the list of profiles the
    /// viewer may grant starts with the "clear" entry, id -1.
    /// </summary>
    public interface IProfilePicker
    {
        NameId SelectedProfile { get; set; }
        List<NameId> GrantableProfiles { get; set; }
        List<InheritedProfileDisplay> InheritedProfiles { get; }

        /// <summary>
        /// True when the viewer may grant some profile here and the held one is among those, so
        /// the viewer may change it.
        /// </summary>
        bool IsEditable { get; }
    }
}
