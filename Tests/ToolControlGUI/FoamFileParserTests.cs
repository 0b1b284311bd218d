using System;
using System.Drawing;
using System.IO;
using System.Linq;
using ToolControlGUI.OpticalToolBox.FoamFiles;
using Xunit;

namespace Tests.ToolControlGUI
{
    public class FoamFileParserTests
    {
        private static string WriteTemp(string text)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".txt");
            File.WriteAllText(path, text);
            return path;
        }

        [Fact]
        public void AFoamFileIsParsedAndWrittenBackWithItsDrawerNumber()
        {
            string path = WriteTemp("Customer: ACME\r\n# comment\r\n" +
                "TYPE=Pallet\tS=1\tPN=P-1\tDESC=Tray\tWINDOW=0,0,10,4\tRUNS=0:10;0:10;0:10;0:10\r\n" +
                "TYPE=Silhouette\tS=2\tPARENT=1\tPN=W-10\tDESC=Wrench 10 mm\tWINDOW=2,1,5,2\tRUNS=0:5;1:2,4:1\r\n" +
                "TYPE=Notch\tWINDOW=20,0,3,1\tRUNS=0:3\r\n");
            string written = path + ".out";
            try
            {
                ParsedFoamFile parsed = FoamFileParser.ParseFoamFile(path);
                Assert.Equal("ACME", parsed.HeaderInfo.Customer);
                Assert.Equal(3, parsed.FoamItems.Count);
                Assert.All(parsed.FoamItems, fi => Assert.Null(fi.Condition));
                FoamFileItem wrench = parsed.FoamItems[1];
                Assert.Equal((FoamObjectTypes.Silhouette, 2, (int?)1, "Wrench 10 mm", 4), (wrench.Type, wrench.SNumber, wrench.ParentSNumber, wrench.Description, wrench.LineNumber));
                Assert.Equal(8, wrench.Silhouette.CountPixels());

                FoamFileParser.WriteToFile(written, 5, parsed);
                ParsedFoamFile reread = FoamFileParser.ParseFoamFile(written);
                Assert.Equal("5", reread.HeaderInfo.Drawer);
                Assert.Equal("ACME", reread.HeaderInfo.Customer);
                Assert.True(parsed.FoamItems.Zip(reread.FoamItems, (a, b) => a.IsMatch(b)).All(m => m));
            }
            finally
            {
                File.Delete(path);
                File.Delete(written);
            }
        }

        [Fact]
        public void EntriesWithProblemsCarryTheirCondition()
        {
            string path = WriteTemp(
                "TYPE=Silhouette\tS=3\tPN=A\tDESC=a\tWINDOW=0,0,4,1\tRUNS=2:3\r\n" +
                "TYPE=Silhouette\tS=4\tPN=B\tWINDOW=0,0,4,1\tRUNS=0:4\r\n" +
                "TYPE=Silhouette\tS=5\tPN=C\tDESC=c\tWINDOW=10,0,4,1\tRUNS=0:4\r\n" +
                "TYPE=LongTool\tS=5\tPN=D\tDESC=d\tWINDOW=20,0,4,1\tRUNS=0:4\tRUNS=0:4\r\n" +
                "TYPE=Silhouette\tS=6\tPN=E\tDESC=e\tWINDOW=30,0,4,1\tRUNS=0:4\r\n" +
                "TYPE=Silhouette\tS=6\tPN=F\tDESC=f\tWINDOW=40,0,4,1\tRUNS=0:4\r\n");
            try
            {
                var conditions = FoamFileParser.ParseFoamFile(path).FoamItems.Select(fi => fi.Condition?.Type).ToList();
                Assert.Equal(new FoamFileParseConditionTypes?[]
                {
                    FoamFileParseConditionTypes.RunCodeExceedsWindow,
                    FoamFileParseConditionTypes.NoDescription,
                    null,
                    FoamFileParseConditionTypes.DuplicateToken,
                    FoamFileParseConditionTypes.DuplicatePositionCode,
                    FoamFileParseConditionTypes.DuplicatePositionCode
                }, conditions);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ScoreRowsBelowTheCameraImageGetTheFillScore()
        {
            using (var bitmap = new Bitmap(8, 8))
            {
                var color = Color.FromArgb(200, 100, 50);
                for (int y = 0; y < 8; y++)
                    for (int x = 0; x < 8; x++)
                        bitmap.SetPixel(x, y, color);

                // A 4 x 2 window on the image's bottom rows with one pixel of overscan: the last
                // score row lies below the image.
                var score = new ToolScoreImage(new ImageHci(bitmap), new Rectangle(2, 6, 4, 2), 1, new PixelHCI(color.ToArgb()));

                Assert.Equal((6, 4), (score.Width, score.Height));
                Assert.All(score.ScoreArray.Take(18), s => Assert.Equal(1, s));
                Assert.All(score.ScoreArray.Skip(18), s => Assert.Equal(64, s));
            }
        }
    }
}
