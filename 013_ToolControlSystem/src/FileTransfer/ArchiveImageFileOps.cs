/*
 * Builds and parses the file names of archived images, where each name is an identifier part, a
 * 14-digit timestamp, a serial number and ".jpg", in that order. The public GetFileName overloads
 * choose the identifier (drawer open or closed, portal, verification or tambour), and all of them
 * reach the three-argument private overload that joins the parts. Parsing runs the other way. The
 * first character picks a layout, a per-layout check validates lengths and fields, and the
 * timestamp offset lets callers read the date or build a year/month storage folder.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlSystem.FileTransfer
{
    public static class ArchiveImageFileOps
    {
        /// <summary>
        /// Fixed 14-character timestamp. Its Length is used throughout parsing to find where the
        /// serial starts, so changing this format changes every length check.
        /// </summary>
        internal const string DATE_FORMAT_STRING = "yyyyMMddHHmmss";
        /// <summary>
        /// Serial length that the verifiers count on. Names built with a serial of a different
        /// length fail validation when parsed.
        /// </summary>
        internal const int EXPECTED_SERIAL_NUMBER_LENGTH = 8;
        internal const string IMAGE_FILE_EXTENSION = ".jpg";

        internal const string TOOLBOX_IMAGE_PREFIX = "Dwr";
        internal const string PORTAL_IMAGE_PREFIX = "Cam";
        internal const string VERIFICATION_IMAGE_PREFIX = "V";
        internal const string TAMBOUR_IMAGE_PREFIX = "T";
        public const string TAMBOUR_BEFORE_IMAGE_PREFIX = TAMBOUR_IMAGE_PREFIX + "B";
        public const string TAMBOUR_AFTER_IMAGE_PREFIX = TAMBOUR_IMAGE_PREFIX + "A";
        public const string TAMBOUR_UNKNOWN_IMAGE_PREFIX = TAMBOUR_IMAGE_PREFIX + "X";   //should never happen, but preventing a crash if we're mixing versions. error check 

        #region Name Constructors

        public static string GetTimeStampString(DateTime timeStamp)
        {
            // InvariantCulture keeps the digits and calendar fixed, so 19 Aug 2016 15:38:46
            // becomes "20160819153846" whatever the machine locale.
            return timeStamp.ToString(DATE_FORMAT_STRING, CultureInfo.InvariantCulture);
        }

        public static string GetFileName(DateTime time, string serialNumber, int drawer, bool isClosedImage)
        {
            return GetFileName(GetTimeStampString(time), serialNumber, drawer, isClosedImage);
        }

        public static string GetFileName(DateTime time, string serialNumber)
        {
            return GetFileName(GetTimeStampString(time), serialNumber);
        }

        public static string GetFileName(DateTime time, string serialNumber, int toolId, int verificationId)
        {
            return GetFileName(GetTimeStampString(time), serialNumber, toolId, verificationId);
        }

        public static string GetFileName(WcfSession sessionInfo, int drawer, bool isClosedImage)
        {
            // Uses the session's preformatted end-time string as it is instead of formatting a
            // DateTime, so that string must already follow DATE_FORMAT_STRING for parsing to work.
            return GetFileName(sessionInfo.EndTimeString, sessionInfo.SerialNumber, drawer, isClosedImage);
        }

        private static string GetFileName(string timeStampString, string serialNumber, int drawer, bool isClosedImage)
        {
            var open = isClosedImage ? "Closed" : "Open";
            // D2 pads the drawer to two digits, so drawer 3 closed gives "Dwr03Closed". A drawer
            // of 100 or more gives three digits, and the toolbox length check rejects that name.
            return GetFileName(timeStampString, serialNumber, $"{TOOLBOX_IMAGE_PREFIX}{drawer:D2}{open}");
        }

        private static string GetFileName(string timeStampString, string serialNumber)
        {
            return GetFileName(timeStampString, serialNumber, PORTAL_IMAGE_PREFIX);
        }

        private static string GetFileName(string timeStampString, string serialNumber, int toolId, int verificationId)
        {
            // Verification 20 with tool 81 gives "V20T81_". The underscore marks where the
            // timestamp starts during parsing.
            return GetFileName(timeStampString, serialNumber, $"{VERIFICATION_IMAGE_PREFIX}{verificationId}T{toolId}_");
        }

        public static string GetFileName(DateTime time, string serialNumber, int toolId, TambourImageModes mode)
        {
            // Falls back to "TX" when the mode reports neither before nor after.
            var tambourModeString = TAMBOUR_UNKNOWN_IMAGE_PREFIX;
            if (mode.IsBefore())
            {
                tambourModeString = TAMBOUR_BEFORE_IMAGE_PREFIX;
            }
            else if (mode.IsAfter())
            {
                tambourModeString = TAMBOUR_AFTER_IMAGE_PREFIX;
            }

            return GetFileName(time, serialNumber, toolId, tambourModeString);
        }

        public static string GetFileName(DateTime time, string serialNumber, int toolId, string tambourPrefix)
        {
            // Tool 81 with prefix "TB" gives "TB81_", which goes ahead of the timestamp.
            return GetFileName(GetTimeStampString(time), serialNumber, $"{tambourPrefix}{toolId}_");
        }

        private static string GetFileName(string timeStampString, string serialNumber, string identifier)
        {
            // Parsing depends on this order: identifier, timestamp, serial, extension, with no
            // separators between the last three.
            return identifier + timeStampString + serialNumber + IMAGE_FILE_EXTENSION;
        }

        #endregion //Image Name Constructors

        #region Image Name Parsing

        private static int GetYearPositionOffsetFromArchiveImageFilename(string fileName)
        {
            // There are several types of image filenames:
            // Dwr##Open20160819153846056426062688.jpg // toolbox drawer open and close images
            // Cam20160819153846056426062688.jpg       // kiosk session image
            // V20T81_20160819153846056426062688.jpg   // 20th verification, tool identifier 81
            // TB81_20160819153846056426062688.jpg   // tambour specific, tool identifier 81, before image
            // TA81_20160819153846056426062688.jpg   // tambour specific, tool identifier 81, after image
            //
            // Return the offset to point to the date/time part of the string

            if (fileName[0] == 'V' || fileName[0] == TAMBOUR_IMAGE_PREFIX[0])
            {
                // For "V" and "T" names the timestamp begins right after the first underscore,
                // whatever the digit counts before it.
                return fileName.IndexOf('_') + 1;
            }
            else if (fileName[0] == 'C')
            {
                // "Cam" is three characters.
                return 3;
            }
            else if (fileName[5] == 'C') // 'Dwr##Closed;
            {
                // "Dwr##Closed" is 11 characters. Index 5 is the first letter after the two drawer
                // digits: 'C' for Closed, 'O' for Open.
                return 11;
            }
            else
            {
                // "Dwr##Open" is 9 characters.
                return 9;
            }
        }

        private static bool VerifyFileNameFormat(string fileName)
        {
            // Dispatches on the first character only. The chosen check then confirms the full
            // prefix, and any other leading character is rejected.
            if (fileName[0] == TOOLBOX_IMAGE_PREFIX[0])
            {
                return VerifyToolboxFileNameFormat(fileName);
            }
            else if (fileName[0] == PORTAL_IMAGE_PREFIX[0])
            {
                return VerifyPortalFileNameFormat(fileName);
            }
            else if (fileName[0] == VERIFICATION_IMAGE_PREFIX[0])
            {
                return VerifyImageCaptureFileNameFormat(fileName);
            }
            else if (fileName[0] == TAMBOUR_IMAGE_PREFIX[0])
            {
                return VerifyTambourImageCaptureFileNameFormat(fileName);
            }
            else
            {
                return false;
            }
        }

        private static bool VerifyToolboxFileNameFormat(string fileName)
        {
            const string open = "Open";
            const string close = "Clos";
            // 3 + 2 + 4 + 14 + 8 + 4 = 35, which is the length of an "Open" name. "Closed" is two
            // letters longer, so only lengths 35 and 37 pass.
            var minLength = TOOLBOX_IMAGE_PREFIX.Length + 2 + close.Length + DATE_FORMAT_STRING.Length + EXPECTED_SERIAL_NUMBER_LENGTH + IMAGE_FILE_EXTENSION.Length;
            if (fileName.Length != minLength && fileName.Length != minLength + 2)
            {
                return false;
            }

            if (!fileName.StartsWith(TOOLBOX_IMAGE_PREFIX))
            {
                return false;
            }

            // Reads the four characters after the drawer digits, which must be "Open" or the start
            // of "Closed". The drawer digits themselves are not checked.
            string openOrClose = fileName.Substring(TOOLBOX_IMAGE_PREFIX.Length + 2, 4);
            if (openOrClose != open && openOrClose != close)
            {
                return false;
            }

            if (!fileName.EndsWith(IMAGE_FILE_EXTENSION))
            {
                return false;
            }

            return true;
        }

        private static bool VerifyPortalFileNameFormat(string fileName)
        {
            // The name must be exactly 3 + 8 + 14 + 4 = 29 characters.
            if (fileName.Length != (PORTAL_IMAGE_PREFIX.Length + EXPECTED_SERIAL_NUMBER_LENGTH + DATE_FORMAT_STRING.Length + IMAGE_FILE_EXTENSION.Length))
            {
                return false;
            }

            if (!fileName.StartsWith(PORTAL_IMAGE_PREFIX))
            {
                return false;
            }

            if (!fileName.EndsWith(IMAGE_FILE_EXTENSION))
            {
                return false;
            }

            return true;
        }

        private static bool VerifyImageCaptureFileNameFormat(string fileName)
        {
            //EG "V20T81_20180110105908328470618."

            //Min = Date and serial + .jpg + shortest verification/tool identifier part
            int minLength = DATE_FORMAT_STRING.Length + EXPECTED_SERIAL_NUMBER_LENGTH + IMAGE_FILE_EXTENSION.Length + 3 + 2;
            //We ave no idea what the max length will ever be, but 20 is safe until we move to 10 billion verifications in 1 session, so don't ever need to update it
            if (fileName.Length < minLength || fileName.Length > minLength + 20)
            {
                // The minimum is 14 + 8 + 4 + 5 = 31, which fits the shortest identifier form
                // "V1T1_". Names up to 51 characters pass.
                return false;
            }

            if (!fileName.StartsWith(VERIFICATION_IMAGE_PREFIX))
            {
                return false;
            }

            int verificationIdStart = 1;

            // The first 'T' after the leading 'V' ends the verification id. For "V20T81_..." it is
            // at index 3, so characters 1 to 2 ("20") must parse as an int.
            int toolIdStart = fileName.IndexOf('T');
            if (toolIdStart < 0)
            {
                return false;
            }

            if (!int.TryParse(fileName.Substring(verificationIdStart, toolIdStart - verificationIdStart), out _))
            {
                return false;
            }

            int underscoreStart = toolIdStart + 1;

            int underscore = fileName.IndexOf('_');
            if (underscore < 0)
            {
                return false;
            }

            // The characters between the 'T' and the underscore ("81") must parse as an int.
            if (!int.TryParse(fileName.Substring(underscoreStart, underscore - underscoreStart), out _))
            {
                return false;
            }

            // Exactly 26 characters must follow the underscore: 14 for the timestamp, 8 for the
            // serial and 4 for the extension.
            if (fileName.Length - underscore - 1 != DATE_FORMAT_STRING.Length + EXPECTED_SERIAL_NUMBER_LENGTH + IMAGE_FILE_EXTENSION.Length)
            {
                return false;
            }

            if (!fileName.EndsWith(IMAGE_FILE_EXTENSION))
            {
                return false;
            }

            return true;
        }

        private static bool VerifyTambourImageCaptureFileNameFormat(string fileName)
        {
            //EG "TB81_20180110105908328470618."
            int prefixLength = TAMBOUR_UNKNOWN_IMAGE_PREFIX.Length; //error cehcking
            // The before, after and unknown prefixes are all two characters long, so prefixLength
            // is 2 whichever one matches.
            if (fileName.StartsWith(TAMBOUR_BEFORE_IMAGE_PREFIX))
            {
                prefixLength = TAMBOUR_BEFORE_IMAGE_PREFIX.Length;
            }
            else if (fileName.StartsWith(TAMBOUR_AFTER_IMAGE_PREFIX))
            {
                prefixLength = TAMBOUR_AFTER_IMAGE_PREFIX.Length;
            }
            else if (fileName.StartsWith(TAMBOUR_UNKNOWN_IMAGE_PREFIX))
            {
                prefixLength = TAMBOUR_UNKNOWN_IMAGE_PREFIX.Length;
            }
            else
            {
                return false;
            }

            //min is a short string for a Tool Id (single digit won't ever happen, but sure) + date + serial + '.jpg' - 1 character for the '_'
            var minLength = DATE_FORMAT_STRING.Length + EXPECTED_SERIAL_NUMBER_LENGTH + IMAGE_FILE_EXTENSION.Length + prefixLength + 2;
            // The minimum of 14 + 8 + 4 + 2 + 2 = 30 allows "TB1_" (prefix, one digit,
            // underscore). Up to ten more characters are accepted.
            if (fileName.Length < minLength || fileName.Length > minLength + 10)
            {
                return false;
            }

            int toolIdStart = prefixLength;

            int underscore = fileName.IndexOf('_');
            if (underscore < 0)
            {
                return false;
            }

            // The tool id is whatever lies between the prefix and the first underscore.
            if (!int.TryParse(fileName.Substring(toolIdStart, underscore - toolIdStart), out _))
            {
                return false;
            }

            if (fileName.Length - underscore - 1 != DATE_FORMAT_STRING.Length + EXPECTED_SERIAL_NUMBER_LENGTH + IMAGE_FILE_EXTENSION.Length)
            {
                return false;
            }

            if (!fileName.EndsWith(IMAGE_FILE_EXTENSION))
            {
                return false;
            }

            return true;
        }

        public static string GetDirectoryPathFromFileName(string fileName, string baseDirectory)
        {
            // No format check is made here. The name must already fit one of the layouts,
            // otherwise the indexing or Substring calls can throw.
            var offset = GetYearPositionOffsetFromArchiveImageFilename(fileName);
            //Images have a year/month directory
            var year = fileName.Substring(offset, 4);
            var month = fileName.Substring(offset + 4, 2);

            // Takes the text between the timestamp and the first '.', which is the serial part.
            // For "Cam" + "20160819153846" + "12345678" + ".jpg", the offset is 3, year "2016" and
            // month "08", giving baseDirectory/2016/08/12345678.
            var dateTimeString = fileName.Substring(offset + DATE_FORMAT_STRING.Length, fileName.IndexOf('.') - (offset + DATE_FORMAT_STRING.Length));
            return Path.Combine(baseDirectory, year, month, dateTimeString);
        }

        public static DateTime? GetDateFromArchiveImageFileName(string fileName)
        {
            // Names that fail the format checks yield null rather than an exception.
            if (!VerifyFileNameFormat(fileName))
            {
                return null;
            }

            var index = GetYearPositionOffsetFromArchiveImageFilename(fileName);
            var dateString = fileName.Substring(index, DATE_FORMAT_STRING.Length);

            try
            {
                // ParseExact also rejects well-shaped but impossible values such as month 13. The
                // catch below turns that into null.
                return DateTime.ParseExact(dateString, DATE_FORMAT_STRING, CultureInfo.InvariantCulture);
            }
            catch
            {
                return null;
            }
        }

        #endregion //Image Name Parsing

        #region Image Name Checks

        public static List<string> GetAllArchiveImageNames()
        {
            // Returns the full paths of all files, of any extension, under the archive image
            // directory and its subfolders, not only names that pass the format checks.
            return Directory.GetFiles(new FileTypesLocator(FileTypes.ArchiveImage, false).Directory, "*.*", SearchOption.AllDirectories).ToList();
        }

        #endregion //Image Name Checks
    }
}
