using Common.EventAggregator.Events;

namespace ToolControlGUI.AdminClient
{
    /// <summary>
    /// Published with the new preferences after the admin preferences were saved.
    /// </summary>
    public class AdminPreferencesUpdateEvent : CompositePresentationEvent<AdminPreferences> { }
}
