namespace ToolControlSystem.Enums
{
    //***************************************************************************
    [System.ComponentModel.TypeConverter(typeof(UserScanSourcesEnumConverter))]
    public enum UserScanSources
    {
        /// <summary>
        /// Values begin at 0, so an unset field reads as RfIdeasBadgeReader.
        /// </summary>
        RfIdeasBadgeReader = 0,
        BadgeReaderSecondary = 1,
        Keyboard = 2,
        Zebra = 3,
        WorkingDirectory = 4,
        Normal = 5,
        PersonalKey = 6,
        Rfid = 7,
        Main = 8,
        MainHighRes = 9,
        Aux = 10,
        MockData = 11,
        BadgeReader = 12,
        FrontDoorBadgeReader = 13,
        EmployeeBadge = 14,
        FrontBadgeReader = 15,
        CardReader = 16,
        Scanner = 17,
        BarcodeWand = 18,
        QrCode = 19,
        ScanIDCard = 20,
    }//enum
}//namespace
