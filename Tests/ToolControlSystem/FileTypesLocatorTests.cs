using System;
using System.IO;
using ToolControlSystem.Enums;
using ToolControlSystem.FileTransfer;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlSystem
{
    [Collection("FileTypesLocator")]
    public class FileTypesLocatorTests
    {
        [Fact]
        public void FoamFileOfADrawerIsInTheDeviceDataFolderOfItsSerialNumber()
        {
            FileTypesLocator.ConfigForAdminClient("server", 8080);

            var locator = new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.FoamFile, SerialNumber = "ZA7AP001", TypeIndex = 3 });

            Assert.Equal("Drawer3.txt", locator.FileName);
            string expectedEnd = Path.Combine("server", "8080", FileTypesLocator.FileDirectoryConstants.DEVICE_DATA_DIRECTORY,
                "ZA7AP001", FileTypesLocator.FileDirectoryConstants.FOAM_FILES, "Drawer3.txt");
            Assert.EndsWith(expectedEnd, locator.FullPath);
        }

        [Fact]
        public void FileNameThatWouldLeaveItsFolderIsRefused()
        {
            FileTypesLocator.ConfigForAdminClient("server", 8080);

            Assert.Throws<ArgumentException>(() =>
                new FileTypesLocator(new WcfFileTransferRequest { Type = FileTypes.Log, FileName = Path.Combine("..", "other.log") }));
        }

        [Fact]
        public void ServiceMigrationMovesTheLegacyFolderUnderTheNamedServiceFolder()
        {
            var serviceName = "Tests.FileTypesLocator." + Guid.NewGuid().ToString("N");
            var serviceDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Tool Control System", serviceName);
            Directory.CreateDirectory(Path.Combine(serviceDirectory, "8080"));
            File.WriteAllText(Path.Combine(serviceDirectory, "8080", "data.txt"), "kept");
            try
            {
                FileTypesLocator.ConfigForServiceOrServiceConfig(new ServicePreferences { ServicePort = 8080 }, true, serviceName);

                Assert.Equal("kept", File.ReadAllText(Path.Combine(FileTypesLocator.GetTargetFileServerPath(null), "data.txt")));
            }
            finally
            {
                FileTypesLocator.ConfigForAdminClient("server", 8080);
                Directory.Delete(serviceDirectory, true);
            }
        }
    }
}
