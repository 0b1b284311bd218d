namespace GuiShared.Printers
{
    /// <summary>
    ///  The entry order for these are used in the DB Authority and ServiceConfig's index selections. Always add new
    ///  values after the last one otherwise you could change the indexes and break stuff.
    /// </summary>
    public enum SupportedPrinterTypes { Label_Zebra, Receipt_Zebra, Receipt_Generic }
}
