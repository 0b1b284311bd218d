/*
 * Per-tab settings read by AbstractAdminDisplayManager's constructor: details editor, filter
 * choices, add permission, and the deactivate and add-new switches.
 */
using Common.EventAggregator.Events;
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient {

    public class AdminDisplayManagerConfig {

        public AbstractMainEditorVM DetailsControl;
        public List<string> FilterChoices;
        public CompositePresentationEvent<int> ObjectUpdateEvent;
        public CompositePresentationEvent<List<int>> BatchObjectUpdateEvent;
        public Permissions AddPermission;
        public bool SupportsDeactivate = true;
        /// <summary>
        /// False skips the add-permission database check and keeps adding disabled.
        /// </summary>
        public bool SupportsAddNew = true;
    }
}
