/*
 * Holds one drawer open or closed event, decoded from a payload or given directly, plus a log
 * string.
 */
namespace GuiShared.Device.Hardware
{
    public class DrawerStateChangeData
    {
        public int     DrawerNumber   { get; }
        public bool    IsOpen         { get; }
        public bool    IsGoodScan     { get; }
        public int     LastLineSeen   { get; }

        public DrawerStateChangeData(byte[] payload)
        {
            int dataIndex = 0;
            byte drawer = payload[dataIndex++];
            if (drawer == 0)
            {
                IsGoodScan = payload[dataIndex++] == 0;
                DrawerNumber = payload[dataIndex++] + 1;
                LastLineSeen = payload[dataIndex++] |
                               payload[dataIndex++] << 8;
            }
            else
            {
                DrawerNumber = drawer;
                // The open form reads only one byte and leaves the scan fields at their defaults.
                IsOpen = true;
            }
        }

        public DrawerStateChangeData(int drawerNumber, bool isOpen, bool isGoodScan, int lastLineSeen = 0)
        {
            DrawerNumber = drawerNumber;
            IsOpen = isOpen;
            IsGoodScan = isGoodScan;
            LastLineSeen = lastLineSeen;
        }

        /// <summary>
        /// The default describes drawer 0 as closed with a bad scan.
        /// </summary>
        public DrawerStateChangeData()
        {
            IsOpen = false;
            IsGoodScan = false;
            LastLineSeen = 0;
            DrawerNumber = 0;
        }
        
        public string LogInfo() 
        {
            return IsOpen? $"{nameof(DrawerNumber)} {DrawerNumber} open"
                         : $"{nameof(DrawerNumber)} {DrawerNumber} closed. {nameof(IsGoodScan)} = {IsGoodScan} {nameof(LastLineSeen)} = {LastLineSeen} from back.";
        }
    }
}
