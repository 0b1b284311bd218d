/*
 * Scan sources for display, numbered explicitly 1 to 10 with no zero member. Keyboard is 2, as it
 * is in UserScanSources.
 */
namespace ToolControlSystem.Enums
{
    //***************************************************************************
    public enum UserScanSourceDisplay
    {
        BadgeScanner = 1,
        Keyboard = 2,
        BarcodeScanner = 3,
        FrontDoorScanner = 4,
        TerminalScanner = 5,
        MainBarcode = 6,
        AuxBarcode = 7,
        RfidCard = 8,
        MainBarcodeKeyboardEmulationMode = 9,
        MainBarcodeHidSerialPortMode = 10,
    }//enum UserScanSourceDisplay
}//namespace
