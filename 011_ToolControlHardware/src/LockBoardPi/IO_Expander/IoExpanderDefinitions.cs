using System;

namespace ToolControlHardware.LockBoardPi.IO_Expander
{
    #region Registers definition
    //
    // "port" denotes the set of physical pins, which are "0" and "1".
    // This nomenclature is perserved throughout the code base here, but is
    //   different from the terminology used on the board and in the schematics.
    //   We will use logical port names and physical pin names throughout.

    // Definition of values for each pin for io expander
    // are copied verbatim below, with capital letters enforced as snake case,
    // and comments added below the definitions.
    // Note that the "Pin Labels" for IO_3_3V_Pins_Port0 use the hardware
    // definition (GPIO_0), which is different from the logical model (Port0).
    // Note also that the "Power On Default" model for IO_5V_Pins_Port0
    // is swapped from GPIO_O-O<->GPIO_1-1.

    [Flags]
    public enum IO_3_3V_Pins_Port0 //See GPIO_0 in schem
    {
        /// <summary>
        /// Each member is one bit of the port register, bit 0 first, so pins can be combined with
        /// bitwise OR.
        /// </summary>
        ExpansionPowerEnable = 0x01,            // Output-High (Hot-plug)
        Enet1PowerDown_ActiveLow = 0x02,        // Output-Low
        Enet2PowerDown_ActiveLow = 0x04,        // Output-Low
        Enet1Reset_ActiveLow = 0x08,            // Output-Low
        Enet2Reset_ActiveLow = 0x10,            // Output-Low
        Enet1Interrupt_ActiveLow = 0x20,        // Input-Interrupt
        Enet2Interrupt_ActiveLow = 0x40,        // Input-Interrupt
        LockPowerEnable = 0x80,                 // Output-Low

        /// <summary>
        /// Inputs sets the direction mask: 0x20 | 0x40 = 0x60 marks the two Ethernet interrupt
        /// lines as inputs and the rest as outputs.
        /// </summary>
        Inputs = Enet1Interrupt_ActiveLow | Enet2Interrupt_ActiveLow, // Bits set high means input, low means output
        /// <summary>
        /// OutputDefaults is the register value written at startup; a pin missing from it starts
        /// low.
        /// </summary>
        OutputDefaults = Enet1PowerDown_ActiveLow | Enet2PowerDown_ActiveLow        // 0x06
    }

    [Flags]
    public enum IO_3_3V_Pins_Port1   //See GPIO_1 in schem
    {
        CameraSyncIn = 0x01,                  // Input
        CameraSyncOut = 0x02,                  // Output
        IlluminationOpenLed_ActiveLow = 0x04,  // Input-Interrupt
        UpsReset = 0x08,                       // Output
        PcLightLoad_ActiveLow = 0x10,          // Output-Low
        SmbusSwitchEnable = 0x20,              // Output-High
        StatusLedRed = 0x40,                   // Output-High
        StatusLedGreen = 0x80,                 // Output- PWM

        /// <summary>
        /// 0x01 | 0x02 | 0x04 | 0x10 = 0x17, so CameraSyncOut and PcLightLoad_ActiveLow are set up
        /// as inputs here despite their pin notes.
        /// </summary>
        Inputs = CameraSyncIn | CameraSyncOut | IlluminationOpenLed_ActiveLow | PcLightLoad_ActiveLow,   // Bits set high means input, low means output
        /// <summary>
        /// Only the SMBus switch enable starts high; the status LEDs start off.
        /// </summary>
        OutputDefaults = SmbusSwitchEnable                       // 0x20
    }

    [Flags]
    public enum IO_5V_Pins_Port0 //See GPIO_A in schem
    {
        CameraSleep_ActiveLow = 0x01,            // Output-High (Hot-plug)
        CameraFastBoot_ActiveLow = 0x02,         // Output-High
        LockDrive = 0x04,                        // Output-Low
        LockDrive_ActiveLow = 0x08,              // Output-Low
        LockSleep_ActiveLow = 0x10,              // Output-Low
        IlluminationLedPowerEnable = 0x20,       // Output-Low
        IlluminationFront = 0x40,                // Output-PWM
        IlluminationRear = 0x80,                 // Output-PWM

        /// <summary>
        /// Zero means every pin on this port is an output.
        /// </summary>
        Inputs = 0x00,     // Bits set high means input, low means output
        /// <summary>
        /// 0x02 | 0x08 = 0x0A; CameraSleep_ActiveLow is not included, so it starts low.
        /// </summary>
        OutputDefaults = CameraFastBoot_ActiveLow | LockDrive_ActiveLow        // 0x0A
    }

    [Flags]
    public enum IO_5V_Pins_Port1    //See GPIO_B in schem
    {
        Expansion0 = 0x01,
        Expansion1 = 0x02,
        Expansion2 = 0x04,
        Expansion3 = 0x08,
        Expansion4 = 0x10,
        Expansion5 = 0x20,
        Expansion6 = 0x40,
        Expansion7 = 0x80,

        Inputs = 0x00,                         // Bits set high means input, low means output
        /// <summary>
        /// All expansion pins start as outputs driven low.
        /// </summary>
        OutputDefaults = 0x00                  // 0x00
    }
    #endregion
}
