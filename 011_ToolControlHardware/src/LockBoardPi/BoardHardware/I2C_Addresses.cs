namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    /// <summary>
    /// An enum for all I2C addresses.
    /// </summary>
    public enum I2C_Addresses
    {
        /// <summary>
        /// Charger and Battery sit on the SMBus side; IO_5V and IO_3_3V are the two IO expanders.
        /// </summary>
        Charger = 0x0A, // address 10 0b0001010
        Battery = 0x0B,
        IO_5V = 0x20,
        IO_3_3V = 0x21,
        SmbusSwitch = 0x70
    }
}
