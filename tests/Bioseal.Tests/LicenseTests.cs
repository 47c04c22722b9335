/*
 * Drives BiosealLicense in a process with no licence loaded. Each call is expected either to fail
 * with a specific LicenseError code, read from the exception's HResult, or to return a hardware
 * code that is checked against the host.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using galnerix.Bioseal;
using Xunit;

namespace galnerix.Bioseal.Tests
{
    public class LicenseTests
    {
        static int Code(Action call) => Assert.Throws<BiosealException>(call).HResult;

        [Fact]
        public void CheckLicenseRefusesEveryPath()
        {
            // A null path, a path to no file and a file with wrong content each give a different
            // code: LicenseNotFound, MissingFile and InvalidLicense.
            Assert.Equal((int)LicenseError.LicenseNotFound, Code(() => BiosealLicense.CheckLicense(null)));
            Assert.Equal((int)LicenseError.MissingFile, Code(() => BiosealLicense.CheckLicense("/nonexistent/licence.lic")));
            string file = Path.GetTempFileName();
            File.WriteAllText(file, "licence");
            Assert.Equal((int)LicenseError.InvalidLicense, Code(() => BiosealLicense.CheckLicense(file)));
            File.Delete(file);
        }

        [Fact]
        public void CheckLicenseBufferRefuses()
        {
            // An empty buffer is rejected as a parameter, while three arbitrary bytes fail as
            // InvalidLicense.
            Assert.Equal((int)LicenseError.InvalidParameter, Code(() => BiosealLicense.CheckLicenseBuffer(new byte[0])));
            Assert.Equal((int)LicenseError.InvalidLicense, Code(() => BiosealLicense.CheckLicenseBuffer(new byte[] { 1, 2, 3 })));
        }

        [Fact]
        public void NoLicenceIsLoaded()
        {
            Assert.Equal((int)LicenseError.LicenseNotFound, Code(() => BiosealLicense.GetLicenseOwner()));
            Assert.Equal((int)LicenseError.LicenseNotFound, Code(() => BiosealLicense.CheckModule("Bioseal")));
        }

        [Fact]
        public void ServerAndCardRefuse()
        {
            Assert.Equal((int)LicenseError.ActivationFailed, Code(() => BiosealLicense.ActivateSerialKeyBuffer("code", "serial", null)));
            Assert.Equal((int)LicenseError.LicenseNotFound, Code(() => BiosealLicense.CheckLicenseWithCard("licence.lic")));
        }

        [Fact]
        public void HostHardwareCodeIsMachineIdHash()
        {
            // The expected Linux code is the lowercase hex SHA-256 of the machine-id file's bytes,
            // so this test needs that file to exist.
            string expected = Convert.ToHexString(SHA256.HashData(File.ReadAllBytes("/etc/machine-id"))).ToLowerInvariant();
            Assert.Equal(expected, BiosealLicense.GetHostHardwareCode(LicenseHardwareCodeType.LinuxOs));
            Assert.Equal((int)LicenseError.DeviceNotCompatible, Code(() => BiosealLicense.GetHostHardwareCode(LicenseHardwareCodeType.WindowsOs)));
        }

        [Fact]
        public void ApplicationHardwareCodeFollowsItsInputs()
        {
            string code = BiosealLicense.GetApplicationHardwareCode("app", "cert");
            // The code is 64 characters long, and changing either argument changes it.
            Assert.Equal(64, code.Length);
            Assert.NotEqual(code, BiosealLicense.GetApplicationHardwareCode("app2", "cert"));
            Assert.NotEqual(code, BiosealLicense.GetApplicationHardwareCode("app", "cert2"));
        }

        [Fact]
        public void ExternalDriveCodeIsPerFilesystem()
        {
            // Both folders sit under the temp folder, so they are expected to share a filesystem
            // and therefore a code.
            string a = Directory.CreateTempSubdirectory().FullName, b = Directory.CreateTempSubdirectory().FullName;
            Assert.Equal(BiosealLicense.GetExternalDriveHardwareCode(LicenseHardwareCodeType.LinuxOs, a),
                         BiosealLicense.GetExternalDriveHardwareCode(LicenseHardwareCodeType.LinuxOs, b));
        }
    }
}
