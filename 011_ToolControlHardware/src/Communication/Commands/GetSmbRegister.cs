/*
 * Selectors for an SMB register read. The three external charge circuits take 0x00–0x02 and the
 * UPS circuit takes 0x10. PandS at 0x03 follows Charger03 numerically even though it stands for
 * two circuits at once.
 */
namespace ToolControlHardware.Communication.Commands
{
    public class GetSmbRegister
    {
        public enum SmbTargetDevices
        {
            ChargingChip = 0x00,
            BatterySlot1 = 0x01,
            BatterySlot2 = 0x02,
        }

        public enum ChargeCircuit
        {
            Charger01 = 0x00,
            Charger02 = 0x01,
            Charger03 = 0x02,
            ChargerUPS = 0x10,
            /// <summary>
            /// Legacy firmware only: both circuits at once.
            /// </summary>
            PandS = 0x03,
        }
    }
}
