/*
 * Lists the on-screen keyboard layouts: serial number entry, full keyboard and ten-key pad.
 */
namespace GuiShared.ViewModels
{
    public enum TouchScreenKeyboardKeySets { SerialNumberEntry, FullKeyboard, TenKey }
}
