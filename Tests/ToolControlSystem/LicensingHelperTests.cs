using System;
using System.Collections.Generic;
using global::ToolControlSystem;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class LicensingHelperTests
    {
        private static LicenseInfo MakeLicense(string signature) => new LicenseInfo
        {
            CompanyName = "Acme",
            CompanyLocation = "Springfield",
            InstallationId = "0123A-4567B-89ABC-DEF01-23456-789AB-CDEF0-12345",
            LicenseSignatureVersion = LicenseInfo.CurrentLicenseSignatureVersion,
            Products = new List<LicenseProductInfo>(),
            Signature = signature
        };

        [Fact]
        public void LicenceWhoseSignatureDoesNotVerifyIsRefused()
        {
            // 256 bytes, the size of a signature made with the 2048-bit licence key, but not made by it.
            string forgedSignature = Convert.ToBase64String(new byte[256]);
            LicenseInfo license = MakeLicense(forgedSignature);

            Assert.False(LicensingHelper.VerifyLicenseSignature(license));
            // The signature is put back after the check.
            Assert.Equal(forgedSignature, license.Signature);
        }

        [Fact]
        public void UnsignedLicenceIsRefused()
        {
            Assert.False(LicensingHelper.VerifyLicenseSignature(MakeLicense(null)));
        }
    }
}
