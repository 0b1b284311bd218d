/*
 * Holds the expected firmware version and checksum words for each board type, and two tests that
 * classify a reported version and checksum pair by the top hex digit of the version. The Pi-based
 * boards use their version word as their own checksum, so their checksum properties return the
 * version.
 */
namespace ToolControlHardware
{
    public static class FirmwareConsts
    {
        public static ushort CameraVersion { get => 0x0304; }
        public static ushort CameraChecksum { get => 0x0695; }

        public static ushort LockBoardVersion { get => 0x802F; }
        public static ushort LockBoardChecksum { get => 0x293C; }

        public static ushort BatteryControlVersion { get => 0x800f; }
        public static ushort BatteryControlChecksum { get => 0xc478; }

        public static ushort LockBoardPiVersion { get => 0x9011; }
        public static ushort LockBoardPiCheckSum { get => LockBoardPiVersion; }

        public static ushort LockBoardPiLinuxVersion { get => 0xa011; }
        public static ushort LockBoardPiLinuxChecksum { get => LockBoardPiLinuxVersion; }

        public static ushort LockBoardPiNewCertVersion { get => 0x9008; }
        public static ushort KeylessEntryPiVersion { get => 0xb00c; }
        public static ushort KeylessEntryPiChecksum { get => KeylessEntryPiVersion; }


        /// <summary>
        /// Example: 0x9011 &amp; 0xF000 gives 0x9000, so a checksum of 0x9011 returns true; a
        /// matching top digit with any other checksum returns false.
        /// </summary>
        public static bool IsLockBoardPi(ushort version, ushort checksum) => ((version & 0xF000) == 0x9000) && (checksum == version);
        public static bool IsLockBoardPiLinux(ushort version, ushort checksum) => ((version & 0xF000) == 0xA000) && (checksum == version);
    }
}
