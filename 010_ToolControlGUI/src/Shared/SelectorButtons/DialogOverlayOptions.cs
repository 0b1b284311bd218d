namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// Currently the only option is the save-changes prompt.
    /// </summary>
    public enum DialogOverlayOptions
    {
        SaveChangesPrompt
    }
}
