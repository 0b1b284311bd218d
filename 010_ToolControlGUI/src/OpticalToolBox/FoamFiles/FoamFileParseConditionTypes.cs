/*
 * Problem kinds a foam file parse can report: token and syntax errors, run code and window faults,
 * duplicates, pallet parent and child placement, missing descriptions and length limits.
 */
namespace ToolControlGUI.OpticalToolBox.FoamFiles
{
    public enum FoamFileParseConditionTypes
    {
        MissingToken, ParsingError, InvalidWindow, RunCodeExceedsWindow, RunCodeParsingError, DuplicatePositionCode, ParentIdNotAPallet, WindowExceedsAuditImage, DuplicateToken, PalletContainsNoChildren, InsidePalletButNotChild,
        ChildOutsidePallet, NoDescription, PartNumberExceedsMaxLength, DescriptionExceedsMaxLength
    }
}
