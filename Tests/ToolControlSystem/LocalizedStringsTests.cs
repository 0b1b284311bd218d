using System.ComponentModel;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class LocalizedStringsTests
    {
        [Fact]
        public void LocalizedEnumConverterGivesResourceText()
        {
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(UserScanSources));

            Assert.Equal("RF IDeas Badge Reader", converter.ConvertToString(UserScanSources.RfIdeasBadgeReader));
        }

        [Fact]
        public void GuiStringIsReadFromResourcesAndTakesItsArguments()
        {
            Assert.Equal("Verify software update 1.0 2.0", string.Format(GUIStrings.VerifySoftwareUpdate, "1.0", "2.0"));
        }
    }
}
