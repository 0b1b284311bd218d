/*
 * A tool crib screen with instructions, selection state and a check for unsaved changes.
 */
namespace ToolControlDevice.ToolCrib;

public interface IToolCribScreenManager
{
    string Instructions { get; }
    bool AreThereUnsavedChanges();
    bool IsSelected { get; set; }
}
