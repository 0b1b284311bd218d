/*
 * Declares the internal contract over a badge scanner library. It covers connecting, choosing the
 * active device by index among GetDeviceCount devices, and reading or setting that device's user
 * ID. It also writes reader configuration into a StringBuilder, optionally building a
 * BadgeFormatter, and reads a scanned ID as a bit count plus single bytes.
 */
using System;
using System.Text;

namespace GuiShared.BadgeScanners
{
    internal interface IRFIdeasHw
    {
        bool Connect();
        void Disconnect();

        bool SupportsLoadConfigFromFile { get; }

        // Library info.
        string GetLibraryVersion();

        // Device Info
        string GetGeneralDeviceLogInfo();

        // Device control.
        int     GetDeviceCount();
        void    SetActiveDevice(short index);

        int     GetDeviceUserID();
        void    SetDeviceUserID(short newUserID);

        // Config
        BadgeFormatter LogReaderConfigInfo(bool createBadgeFormatter, StringBuilder sb);
        int     GetLastLibraryError();

        // Data
        int     GetIdNumBitsLegacy(short maxBufferSize);
        int     GetIdNumBits(short maxBufferSize);

        byte    GetIdByte(short index);
        char    GetPartNumberChar(UInt16 index);

        bool LoadConfigFromFile(string filePath);
    }
}
