namespace ToolControlGUI.Shared.SelectorButtons
{
    /// <summary>
    /// The prompts DialogOverlayVMFactory builds.
    /// </summary>
    public enum DialogOverlayOptions
    {
        SaveChangesPrompt,
        CancelConfirm
    }
}
