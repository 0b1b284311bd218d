using System;
using System.IO;
using System.Linq;
using System.Text;
using MigrationLegacy;
using ToolControlDevice.Hardware.Toolbox.DrawerTraining;
using Xunit;

namespace Tests.ToolControlDevice
{
    /// <summary>
    /// The legacy-data import: the import folder is read and its pocket colors are turned into
    /// pocket signatures, as the new-device setup does before it writes anything.
    /// </summary>
    public class LegacyImportTests : IDisposable
    {
        private readonly string mFolder = Path.Combine(Path.GetTempPath(), "LegacyImportTests_" + Guid.NewGuid().ToString("N"));

        public LegacyImportTests()
        {
            Directory.CreateDirectory(mFolder);
        }

        public void Dispose()
        {
            Directory.Delete(mFolder, true);
        }

        private static string Colors(int regionId, int type, int count)
        {
            var builder = new StringBuilder();
            for (int i = 0; i < count; i++)
            {
                builder.Append($"<Color><ToolRegionId>{regionId}</ToolRegionId><Type>{type}</Type><Hue>{10 + i}</Hue><Saturation>5</Saturation><Intensity>100</Intensity><Amount>{20 + i}</Amount></Color>");
            }
            return builder.ToString();
        }

        /// <summary>
        /// Region 7 of pocket 312 (drawer 3) has ten absence and ten presence colors; region 8 has
        /// only nine absence colors, so that set is left out and flagged.
        /// </summary>
        private void WriteImportFolder()
        {
            File.WriteAllText(Path.Combine(mFolder, "sn.bin"), "  TB-0001234\r\n");
            File.WriteAllText(Path.Combine(mFolder, "LegacyData.xml"),
                "<?xml version=\"1.0\"?><LegacyData>" +
                "<BoxParameters><LockDelayCount>4</LockDelayCount></BoxParameters>" +
                "<ToolList><Tool><PocketID>312</PocketID><PartNumber>W-10</PartNumber><Tag>E200</Tag></Tool></ToolList>" +
                "<PocketList><Pocket><PocketID>312</PocketID><Drawer>3</Drawer><Tolerance>45</Tolerance></Pocket></PocketList>" +
                "<RegionList>" +
                "<ToolRegion><CameraID>7</CameraID><Camera>1</Camera><PixelCount>400</PixelCount><PocketID>312</PocketID></ToolRegion>" +
                "<ToolRegion><CameraID>8</CameraID><Camera>2</Camera><PixelCount>300</PixelCount><PocketID>312</PocketID></ToolRegion>" +
                "</RegionList>" +
                "<ColorList>" + Colors(7, 0, 10) + Colors(7, 1, 10) + Colors(8, 0, 9) + "</ColorList>" +
                "<DrawerTrainedDataList><DrawerTrainedData><DrawerID>3</DrawerID><CamerasTrained>true</CamerasTrained><PresentSigTrained>true</PresentSigTrained></DrawerTrainedData></DrawerTrainedDataList>" +
                "</LegacyData>");
        }

        [Fact]
        public void ImportFolderGivesOnePocketSignaturePerPocketWithConvertedTolerance()
        {
            WriteImportFolder();

            var data = Serializer.ReadFromFiles(mFolder);
            Assert.Equal("TB-0001234", data.SerialNumber);
            Assert.Equal(4, data.BoxParameters.LockDelayCount);
            Assert.Null(data.BoxParameters.UnlockDelayCount);
            Assert.Equal("W-10", data.ToolList.Single().PartNumber);

            var translator = new Translator(data);
            translator.ConstructModernPocketSignatureList();

            var translated = translator.GetImportedPocketSignaturesFromDrawer(3).Single();
            Assert.Equal(312, translated.Signature.Cache.PocketID);
            // Legacy tolerance 45 becomes (45 - 25) / 2.
            Assert.Equal(10, translated.Signature.Cache.Tolerance);
            Assert.Equal(new[] { 2, 3 }, translated.Signature.Regions.Select(r => r.CameraNumber));
            Assert.Equal(2, translated.Signature.Regions[0].StoredSignatures.Count);
            Assert.Empty(translated.Signature.Regions[1].StoredSignatures);
            Assert.Equal(SignatureStatusStates.MissingAbsentSigs | SignatureStatusStates.MissingPresentSigs, translated.Status);
            Assert.Empty(translator.GetImportedPocketSignaturesFromDrawer(1));
        }

        [Fact]
        public void DrawerWithOnlyTheAlignedFoamFileIsNotValidForImport()
        {
            WriteImportFolder();
            var aligned = Directory.CreateDirectory(Path.Combine(mFolder, "aligned")).FullName;
            var unaligned = Directory.CreateDirectory(Path.Combine(mFolder, "unaligned")).FullName;
            File.WriteAllText(Path.Combine(aligned, "drawer3.txt"), "");
            var data = Serializer.ReadFromFiles(mFolder);

            var result = LegacyTrainingImporter.CheckForValidDrawerImportData(3, data, new Translator(data), null,
                aligned, unaligned, mFolder, DateTime.UtcNow);

            Assert.True(result.HasAnyDrawerData);
            Assert.False(result.IsValidForImport);
        }
    }
}
