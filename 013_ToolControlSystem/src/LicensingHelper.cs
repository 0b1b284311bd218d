/*
 * Verifies license signatures, validates license contents and converts licenses to and from XML.
 * Verification rebuilds the exact text that was signed. It serializes the license without its
 * Signature through ToXmlString, which applies the version-specific overrides from LicenseInfo and
 * normalizes line endings. It then checks an RSA signature with SHA-512 over the UTF-16 bytes
 * against a public key embedded as XML. The Validate overloads collect a localized message for
 * every failing field rather than stopping at the first.
 */
using Common;
using ToolControlSystem.LocalizedText;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace ToolControlSystem
{
    public static class LicensingHelper
    {
        /// <summary>
        /// An ID is 8 segments of 5 characters joined by 7 dashes: 8 × 5 = 40 characters, plus 7
        /// dashes gives 47.
        /// </summary>
        public const int INSTALLATION_ID_EXPECTED_LENGTH_WITH_SEPARATORS = 47;
        public const int INSTALLATION_ID_EXPECTED_LENGTH = 40;
        public const int INSTALLATION_ID_EXPECTED_SEGMENT_COUNT = 8;
        public const int INSTALLATION_ID_SECTION_SIZE = 5;
        /// <summary>
        /// Characters rejected in free-text license fields by the validators below.
        /// </summary>
        private static readonly char[] mForbiddenChars = ("<" + ">" + "&" + "\"" + ";" + "=").ToCharArray();

        /// <summary>
        /// Holds only the exponent and modulus, so it can verify signatures but not create them.
        /// </summary>
        private const string PUBLIC_KEY_STRING =
                    "<?xml version=\"1.0\" encoding=\"utf-16\"?>\r\n" +
                    "<RSAParameters xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\">\r\n" +
                    "  <Exponent>AQAB</Exponent>\r\n" +
                    "  <Modulus>xTwWlbFYl/os9E9+UMOIIqnJ0tz0Uhr5lhn+0WlTpQ61q8kaiVAxHPlng0jww7WxsV5Qh1TJUBXC5Au/G3AYWVBqxTA0yx0/XBjd3QbHfIPE8G545thJo87b5J+I3d1S6V4FA7LTjxfEsG28d8tBAkc2f/+ol7WG6IDde1Ma+JsZKCUkp+MB2YJB96pikDL2RUouQ7Wwnjxr/oh43lCVoHTvbyqXiazKJJCk/II68fuFbmZGhsH/gRhbwZdkD8sA02qCNts4cFBCYjrCydBTJUuNj7UiwLOP0XQkWynTuDO8E6E1QE7AH6MeD1xq7RHPePZn8q4c3w6ajclGH4g4hQ==</Modulus>\r\n" +
                    "</RSAParameters>";

        public static bool VerifyLicenseSignature(LicenseInfo license)
        {
            if (license?.Signature == null)
            {
                return false;
            }

            // A signature cannot cover itself, so it is cleared while the license is serialized
            // and put back afterwards. The license object is changed during the call, so it must
            // not be read elsewhere at the same time.
            String licenseStrBackup = license.Signature;
            license.Signature = null;
            bool result = LicensingHelper.VerifySignature(license.ToXmlString(), licenseStrBackup);
            license.Signature = licenseStrBackup;

            return result;
        }

        private static bool VerifySignature(string data, string signature)
        {
            // Encoding.Unicode gives UTF-16 little-endian bytes, matching the utf-16 declaration
            // that a StringWriter makes the serializer emit.
            byte[] dataBytes = System.Text.Encoding.Unicode.GetBytes(data);
            // A signature that is not valid Base64 makes FromBase64String throw FormatException
            // instead of returning false.
            byte[] sigBytes = System.Convert.FromBase64String(signature);

            RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
            RSAParameters publicKeyTestParams;
            using (StringReader textReader = new StringReader(PUBLIC_KEY_STRING))
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(RSAParameters));
                // The key is deserialized from its XML text on every call.
                publicKeyTestParams = (RSAParameters)xmlSerializer.Deserialize(textReader);
            }
            rsa.ImportParameters(publicKeyTestParams);

            // VerifyData hashes the data with SHA-512 and checks that hash against the signature
            // with the public key.
            return rsa.VerifyData(dataBytes, new SHA512CryptoServiceProvider(), sigBytes);
        }

        private static string InvalidCharacterDetailErrorString()
        {
            return string.Join(" ", mForbiddenChars) + " " + GUIStrings.Invalid;
        }

        public static List<string> Validate(this LicenseInfo licenseInfo)
        {
            // Accepts only product-style licenses: a non-zero ToolCribInstancesMaximum or any
            // ExpirationDate is reported as invalid. Company name and location must be non-blank
            // and free of forbidden characters.
            List<string> errorMessages = new List<string>();

            if (string.IsNullOrWhiteSpace(licenseInfo.CompanyName))
            {
                errorMessages.Add(GUIStrings.Company + " (" + GUIStrings.Name + "): " + GUIStrings.CannotBeBlank);
            }
            else if (licenseInfo.CompanyName.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(GUIStrings.Company + " (" + GUIStrings.Name + "): " + InvalidCharacterDetailErrorString());
            }

            if (string.IsNullOrWhiteSpace(licenseInfo.CompanyLocation))
            {
                errorMessages.Add(GUIStrings.Company + " (" + GUIStrings.Location + "): " + GUIStrings.CannotBeBlank);
            }
            else if (licenseInfo.CompanyLocation.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(GUIStrings.Company + " (" + GUIStrings.Location + "): " + InvalidCharacterDetailErrorString());
            }

            errorMessages.AddRange(ValidateInstallationId(licenseInfo.InstallationId));

            if (licenseInfo.ToolCribInstancesMaximum != 0)
            {
                errorMessages.Add(GUIStrings.ToolCribInstancesMaximum + ": " + GUIStrings.InvalidParameter);
            }
            if (licenseInfo.ExpirationDate != null)
            {
                errorMessages.Add(GUIStrings.ExpirationDate + ": " + GUIStrings.InvalidParameter);
            }

            // Product messages follow the license-level ones, in list order.
            licenseInfo.Products.ForEach(p => errorMessages.AddRange(p.Validate()));

            return errorMessages;
        }

        public static List<string> Validate(this LicenseProductInfo licenseProductInfo)
        {
            // For each text field, the blank check comes before the character check, so a field
            // yields at most one message. Counts may be zero but not negative.
            List<string> errorMessages = new List<string>();

            if (string.IsNullOrWhiteSpace(licenseProductInfo.PartNumber))
            {
                errorMessages.Add(GUIStrings.PartNumber + ": " + GUIStrings.CannotBeBlank);
            }
            else if (licenseProductInfo.PartNumber.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(GUIStrings.PartNumber + ": " + InvalidCharacterDetailErrorString());
            }

            if (string.IsNullOrWhiteSpace(licenseProductInfo.Description))
            {
                errorMessages.Add(GUIStrings.Description + ": " + GUIStrings.CannotBeBlank);
            }
            else if (licenseProductInfo.Description.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(GUIStrings.Description + ": " + InvalidCharacterDetailErrorString());
            }

            if (licenseProductInfo.SupportExpirationDate == null)
            {
                errorMessages.Add(GUIStrings.ExpirationDate + ": " + GUIStrings.CannotBeBlank);
            }
            else if (!LicenseProductInfo.ExpirationDateTryParse(licenseProductInfo.SupportExpirationDate, out _))
            {
                errorMessages.Add(GUIStrings.ExpirationDate + ": " + GUIStrings.InvalidParameter);
            }
            else if (licenseProductInfo.SupportExpirationDate.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add(GUIStrings.ExpirationDate + ": " + InvalidCharacterDetailErrorString());
            }

            // BaseProductKey may be null or blank; it is only checked for forbidden characters.
            if (licenseProductInfo.BaseProductKey != null && licenseProductInfo.BaseProductKey.IndexOfAny(mForbiddenChars) >= 0)
            {
                errorMessages.Add("BaseProductKey: " + InvalidCharacterDetailErrorString());
            }

            if (licenseProductInfo.NumberOfToolCribInstances < 0)
            {
                errorMessages.Add(GUIStrings.ToolCrib + " (" + GUIStrings.Instances + "): " + GUIStrings.InvalidParameter);
            }

            if (licenseProductInfo.NumberOfToolCribSeats < 0)
            {
                errorMessages.Add(GUIStrings.ToolCribSeat + ": " + GUIStrings.InvalidParameter);
            }

            return errorMessages;
        }

        public static List<string> ValidateInstallationId(String installationId)
        {
            // The checks stop at the first failure, so at most one message results. A valid ID has
            // 47 characters in 8 dash-separated segments of 5 uppercase hexadecimal digits.
            List<string> errorMessages = new List<string>();

            if (string.IsNullOrWhiteSpace(installationId))
            {
                errorMessages.Add(GUIStrings.InstallationId + ": " + GUIStrings.CannotBeBlank);
            }
            else if (installationId.Length != INSTALLATION_ID_EXPECTED_LENGTH_WITH_SEPARATORS)
            {
                errorMessages.Add(GUIStrings.InstallationId + ": " + GUIStrings.InvalidParameter);
            }
            else if (installationId.Split('-').Length != INSTALLATION_ID_EXPECTED_SEGMENT_COUNT)
            {
                errorMessages.Add(GUIStrings.InstallationId + ": " + GUIStrings.InvalidParameter);
            }
            else if (installationId.Split('-').Any(s => s.Length != INSTALLATION_ID_SECTION_SIZE))
            {
                errorMessages.Add(GUIStrings.InstallationId + ": " + GUIStrings.InvalidParameter);
            }
            else if (!Regex.IsMatch(installationId, "^[0-9A-F-]+$"))
            {
                errorMessages.Add(GUIStrings.InstallationId + ": " + GUIStrings.InvalidParameter);
            }

            return errorMessages;
        }

        /// <summary>
        /// Modified from
        /// http://stackoverflow.com/questions/12077483/serialize-an-object-as-property-in-xml-c-sharp
        /// </summary>
        public static string ToXmlString(this LicenseInfo licenseInfo)
        {
            using (StringWriter textWriter = new StringWriter())
            {
                // Uses the runtime type and the overrides for this license's signature version, so
                // the text has the same form that VerifyLicenseSignature checks.
                var xmlSerializer = new XmlSerializer(licenseInfo.GetType(), licenseInfo.GetOverridesForSerialization());
                xmlSerializer.Serialize(textWriter, licenseInfo);
                
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
                {
                    return textWriter.ToString();
                }
                else
                {
                    // Other platforms need "\r\n" so we can check signatures of saved licenses.
                    return textWriter.ToString().Replace("\n", "\r\n");
                }
            }
        }

        /// <summary>
        /// Modified from
        /// http://stackoverflow.com/questions/12077483/serialize-an-object-as-property-in-xml-c-sharp
        /// </summary>
        public static LicenseInfo FromXmlString(this string licenseString)
        {
            // Reads with no overrides, so every element present is deserialized whatever the
            // signature version. Missing elements keep their defaults.
            var xmlSerializer = new XmlSerializer(typeof(LicenseInfo));
            using (StringReader textReader = new StringReader(licenseString))
            {
                return (LicenseInfo)xmlSerializer.Deserialize(textReader);
            }
        }

        public static int DaysUntilExpiration(this LicenseInfo licenseInfo, DateTime date)
        {
            // Measures from date to the end of the expiration day, and the cast truncates toward
            // zero. At noon on the expiration day the span is 0.5 days and gives 0; at that day's
            // midnight it gives 1.
            var ts = licenseInfo.ExpirationDateTime.AddDays(1) - date;
            return (int)ts.TotalDays;
        }
    }
}
