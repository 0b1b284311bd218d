using System;
using System.IO;
using Common;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using Xunit;

namespace Tests.ToolControlOperations
{
    /// <summary>
    /// The licence check at start reads the licence file that FileTypesLocator names. No licence is
    /// made or signed here: only a missing file and an unsigned licence are checked.
    /// </summary>
    [Collection("FileTypesLocator")]
    public class LicenseValidatorTests : IDisposable
    {
        private readonly string mLicensePath;

        public LicenseValidatorTests()
        {
            FileTypesLocator.ConfigForUtilityApps("Tests.LicenseValidator." + Guid.NewGuid().ToString("N"));
            mLicensePath = new FileTypesLocator(FileTypes.LicenseFile).FullPath;
        }

        public void Dispose()
        {
            // The folder of this run (ProgramData\Tool Control System\<run name>).
            var runDirectory = Path.GetDirectoryName(Path.GetDirectoryName(mLicensePath));
            if (Directory.Exists(runDirectory))
            {
                Directory.Delete(runDirectory, true);
            }
        }

        [Fact]
        public void MissingOrUnsignedLicenseIsRefusedAtStart()
        {
            Assert.False(File.Exists(mLicensePath));
            var missing = LicenseValidator.GetCurrent();
            Assert.Null(missing);
            Assert.Equal(ConditionCodes.LicenseNotInstalled, LicenseValidator.LicenseValidationCheck(missing, "installation"));

            var unsigned = new LicenseInfo { CompanyName = "Test company", Signature = "AAAA" };
            Directory.CreateDirectory(Path.GetDirectoryName(mLicensePath));
            XmlReaderSafe.WriteToXmlFile(unsigned, mLicensePath);

            Assert.Null(LicenseValidator.GetCurrent());
            Assert.Equal(ConditionCodes.LicenseSignatureInvalid, LicenseValidator.LicenseValidationCheck(unsigned, "installation"));
        }
    }
}
