/*
 * Loads the installed license file and checks its signature, expiry and service permission. It
 * also derives a machine-bound installation id by hashing hardware and Windows identifiers.
 */
using System;
using System.Linq;
using System.Text;
using Common;
using System.Security.Cryptography;
using ToolControlSystem;
using ToolControlSystem.Enums;
using System.Text.RegularExpressions;
using ToolControlSystem.FileTransfer;
using Microsoft.Win32;
using System.Management;

namespace ToolControlOperations
{
    public static class LicenseValidator
    {
        public static LicenseInfo GetCurrent(bool suppressNormalLogWrite = false)
        {
            try
            {
                // Any read or parse failure is caught below, logged, and turned into a null
                // result.
                var currentLicense = XmlReaderSafe.ReadFromXmlFile<LicenseInfo>(new FileTypesLocator(FileTypes.LicenseFile).FullPath);

                if (LicensingHelper.VerifyLicenseSignature(currentLicense))
                {
                    if (!suppressNormalLogWrite)
                    {
                        Log.Write("License verified: " + currentLicense.LogInfo());
                    }
                    return currentLicense;
                }

                // A license with a bad signature is logged and yields null, the same as a missing
                // one.
                Log.Write("Invalid license signature: " + currentLicense.LogInfo());
            }
            catch (Exception e)
            {
                Log.Write(e);
            }
            return null;
        }

        public static string GetInstallationId(bool logSystemInfo = false)
        {
            var machineId = RegistryHelper.GetRegistryValue(RegistryHive.LocalMachine, @"SOFTWARE\Microsoft\Cryptography", "MachineGuid");
            var queryProcessor = WmiHelper.RunQuery("Processor", "ProcessorId", logProblems: logSystemInfo);
            var queryBaseboardProduct = WmiHelper.RunQuery("BaseBoard", "Product", logProblems: logSystemInfo);
            var queryBaseboardManufacturer = WmiHelper.RunQuery("BaseBoard", "Manufacturer", logProblems: logSystemInfo);
            var queryBaseboardSerial = WmiHelper.RunQuery("BaseBoard", "SerialNumber", logProblems: logSystemInfo);
            var queryBIOSSerial = WmiHelper.RunQuery("BIOS", "SerialNumber", logProblems: logSystemInfo);
            // Absent values contribute nothing to the join. If MachineGuid is absent,
            // RegistryHelper returns the text "default", which is hashed instead.
            var list = new[]{queryProcessor,
                queryBaseboardProduct,
                queryBaseboardManufacturer,
                queryBaseboardSerial,
                queryBIOSSerial,
                machineId};

            // combine processor id, baseboard and BIOS details and the machine id
            byte[] hashvalue;
            using (var hash = new SHA1CryptoServiceProvider())
            {
                // The values are joined with no separator and encoded as UTF-16 before hashing
                // with SHA-1, which gives 20 bytes.
                hashvalue = hash.ComputeHash(Encoding.Unicode.GetBytes(string.Join("", list)));
            }

            // 20 bytes give 40 hex digits. A dash is inserted after every 5, giving 8 groups and
            // 48 characters. Substring(0, 47) drops the trailing dash, for example
            // "ABCDE-FGHIJ-...-VWXYZ".
            var result = Regex.Replace(BitConverter.ToString(hashvalue).Replace("-", ""), string.Format(".{{{0}}}", 5), "$0-").Substring(0, 47);
            if (logSystemInfo)
                Log.Write(result + ": " + string.Join(";", list));
            // Any reported issue makes the method throw instead of returning an id.
            var validationIssues = LicensingHelper.ValidateInstallationId(result);
            if (validationIssues.Count > 0)
            {
                throw new ToolControlException(new ConditionInfo(ConditionCodes.COND_INSTALLATION_ID_VALIDATION_FAILURE,
                    ConditionLocations.LICENSE_MANAGER,
                    String.Join(Environment.NewLine, validationIssues)));
            }

            return result;
        }

        /// <summary>
        /// Determines if the license is valid.  If invalid, an appropriate condition is returned. 
        /// </summary>
        public static ConditionCodes LicenseValidationCheck(LicenseInfo license, string installationId)
        {
            // Checks run in a fixed order, and the first failing check decides the code.
            if (license == null)
                return ConditionCodes.LicenseNotInstalled;

            if (LicensingHelper.VerifyLicenseSignature(license))
            {
                // Without service permission, an expired service demo is reported. Otherwise it is
                // reported as an installation-id mismatch.
                if (!license.AllowServiceInstallation)
                {
                    if (license.IsServiceDemoExpired)
                        return ConditionCodes.ServiceDemoLicenseExpired;
                    else
                        return ConditionCodes.LicenseInstallationIdNoMatch;
                }
                
                var daysLeft = LicensingHelper.DaysUntilExpiration(license, DateTime.Now);
                // A negative day count means the expiry date has passed. Zero days left still
                // counts as Success.
                if (daysLeft < 0)
                    return ConditionCodes.LicenseExpired;
                return ConditionCodes.Success;
            }
            return ConditionCodes.LicenseSignatureInvalid;
        }
    }
}
