/*
 * Parses S-record text lazily, yielding one byte array per data record as the caller enumerates.
 * S1, S2 and S3 records carry 2, 3 and 4 address bytes. Each array holds the address widened to
 * four bytes in reverse order, least significant first, followed by the data bytes. Other record
 * types and lines shorter than four characters are skipped. A line not starting with 'S', or one
 * failing its checksum, throws FormatException. The file stays open until enumeration ends or the
 * enumerator is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace GuiShared.Device.Hardware.Boot
{
    public static class SFileParser
    {
        public static IEnumerable<byte[]> ReadDataFromSFile(string sFileName)
        {
            using (var sFileStream = File.Open(sFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var sFile = new StreamReader(sFileStream))
            {
                string line;
                while ((line = sFile.ReadLine()) != null)
                {
                    var length = line.Length;
                    if (length < 4)
                    {
                        continue; // ignore empty lines
                    }

                    if (line[0] != 'S')
                    {
                        throw new FormatException($"Unexpected first character in download file line, was {line[0]} instead of expected 'S'");
                    }

                    int headerLen;
                    if (line[1] == '1')
                    {
                        headerLen = 2;
                    }
                    else if (line[1] == '2')
                    {
                        headerLen = 3;
                    }
                    else if (line[1] == '3')
                    {
                        headerLen = 4;
                    }
                    else
                    {
                        continue;
                    }

                    byte checksum = 0;

                    // count
                    var count = (byte)((CharToHex((byte)line[2]) << 4) + CharToHex((byte)line[3]));
                    checksum += count;

                    // Count covers address, data and checksum bytes, so the array holds 4 address
                    // bytes plus count - headerLen - 1 data bytes; an S1 line with count 0x05
                    // gives 2 data bytes and a 6-byte array.
                    var dataLine = new byte[count - headerLen + 4 - 1];
                    // Address bytes are right-aligned into a big-endian 4-byte buffer, so shorter
                    // addresses get leading zero bytes.
                    var startIndex = 4 - headerLen;

                    var address = new byte[4];
                    for (var i = 0; i < headerLen; i++)
                    {
                        address[startIndex++] = (byte)((CharToHex((byte)line[4 + i * 2]) << 4) + CharToHex((byte)line[5 + i * 2]));
                    }

                    var startPtr = 0;
                    // Copies the address reversed, least significant byte first, into the start of
                    // the output.
                    for (var i = 3; i >= 0; i--)
                    {
                        dataLine[startPtr++] = address[i];
                        checksum += address[i];
                    }

                    // Index of the first data character: 2 for the type, 2 for the count and 2 per
                    // address byte; for S1 that is (2 + 2) * 2 = 8.
                    var dataChars = (headerLen + 2) * 2; // other count will be byte count; also add address count

                    count -= (byte)(headerLen + 1); // reduce count for no address bytes, reduce for checksum byte

                    for (var i = 0; i < count; i++)
                    {
                        var thisByte = (byte)((CharToHex((byte)line[dataChars]) << 4) + CharToHex((byte)line[dataChars + 1]));
                        dataChars += 2; // next byte!

                        dataLine[startPtr++] = thisByte;
                        checksum += thisByte;
                    }

                    // checksum
                    var lineChecksum = (byte)((CharToHex((byte)line[dataChars]) << 4) + CharToHex((byte)line[dataChars + 1]));
                    checksum += lineChecksum;
                    // The record checksum is the ones' complement of the other bytes' sum, so
                    // adding it must give 0xFF modulo 256.
                    if (checksum != 0xff)
                    {
                        throw new FormatException("Line checksum error");
                    }

                    yield return dataLine;
                }
            }
        }

        /// <summary>
        /// Maps ASCII '0'-'9' to 0-9 and uppercase 'A'-'F' to 10-15, for example 'A' (0x41) - 0x37
        /// = 10.
        /// </summary>
        private static byte CharToHex(byte val)
        {
            if (val > 0x39)
            {
                return (byte)(val - 0x37);
            }

            return (byte)(val - 0x30);
        }
    }
}
