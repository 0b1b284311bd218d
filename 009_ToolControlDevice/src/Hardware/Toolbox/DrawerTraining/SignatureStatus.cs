/*
 * Choices for handling a color tag change, and flag states for a drawer's signatures.
 */
namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining;

public enum ColorTagChangeUserOptions
{
	NotSelected, AcceptChangeToExistingTool, AcceptChangeNewTool, RejectChangeIncorrectValue, RejectChangeToolMissing
}

[System.Flags]
public enum SignatureStatusStates
{
    /// <summary>
    /// Zero, so Valid means that no other flag is set.
    /// </summary>
    Valid = 0,
    MissingAbsentSigs = 1,
    MissingPresentSigs = 2,
    Invalid = 4,
    CompletelyMissing = 8
}
