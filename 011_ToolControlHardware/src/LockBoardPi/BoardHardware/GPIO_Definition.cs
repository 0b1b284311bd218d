/*
 * Names each board signal by its GPIO pin number; all seventeen numbers differ, so casting a pin
 * number back yields exactly one name.
 */
namespace ToolControlHardware.LockBoardPi.BoardHardware
{
    /// <summary>
    /// An enum for all GPIO definitions.
    /// </summary>
    public enum GPIO_Definition
    {
        IO_3_3V_Int_ActiveLow = 4,
        Camera1PowerEnable = 5,
        Camera2PowerEnable = 6,
        PowerKill_ActiveLow = 12,
        Camera3PowerEnable = 13,
        ExpansionPowerEnable = 16,
        IO_3_3V_Reset_ActiveLow = 17,
        PowerButtonPush_ActiveLow = 18,
        Camera4PowerEnable = 19,
        IlluminationPowerEnable = 20,
        /// <summary>
        /// Camera pins don't follow camera order: Camera6 uses 21, while Camera5 uses 26.
        /// </summary>
        Camera6PowerEnable = 21,
        IO_5V_Reset_ActiveLow = 22,
        DrawerSensor = 23,
        LockSensor = 24,
        I2C_SMB_Int_ActiveLow = 25,
        Camera5PowerEnable = 26,
        IO_5V_Int_ActiveLow = 27
    }
}
