using ToolControlSystem.DisplayClasses;

namespace ToolControlGUI.AdminClient {

    /// <summary>
    /// The contract the admin client uses to manage each tab's changes, filters, selection and
    /// disposal.
    /// </summary>
    public interface IAdminTabItem {

        bool IsChangedWithInfo(out string changeType);
        bool IsChanged { get; }
        bool IsFiltered { get; }
        bool IsSelected { get; set; }

        void ExecuteHotLink(HotLinkNavigationInfo hotLink);
        void ClearFilters();
        void Dispose();

        /// <summary>
        /// Always call ClearFilters() if your UI uses filters after calling SaveChanges(), for every subclass that
        /// implemented SaveChanges(), there is a delayedSuccessCallback that does it for you.  This is to provide a better
        /// user experience for the user when they save changes, because if the validation has errors, we want to show that
        /// all of the items, not just the one for the update.
        ///
        /// We don't want the filter-out behavior to trigger before show the validation error.
        /// 
        /// This will NOT block user interface, that's why we need to take a callback.
        ///
        /// </summary>
        bool SaveChanges();

        /// <remarks>this isn't async, only the optional delayedSuccessCallback might be.
        /// </remarks>
        bool SaveChanges(System.Action delayedSuccessCallback);

        /// <summary>
        /// Drops unsaved edits and resets the changed state.
        /// </summary>
        void ClearChanges();
    }
}
