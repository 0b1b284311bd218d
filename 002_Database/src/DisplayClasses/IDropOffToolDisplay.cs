namespace Database.DisplayClasses
{
    /// <summary>
    /// A tool or personal tool dropped off at a locker hub: the status changes made at drop-off,
    /// which can be undone, and the in-process record it travels under.
    /// </summary>
    public interface IDropOffToolDisplay : IToolDisplay
    {
        string StatusChangesString { get; }
        int? InProcessId { get; set; }
        /// <summary>
        /// The tool id, or the personal tool id for a personal tool.
        /// </summary>
        int ItemId { get; }
        void UndoStatusChanges();
    }

    public interface IDropOffToolDisplay<T> : IDropOffToolDisplay, IToolDisplay<T>
    {
    }
}
