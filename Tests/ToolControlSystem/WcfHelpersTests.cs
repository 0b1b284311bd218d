using System.Collections.Generic;
using System.Linq;
using ToolControlSystem.Wcf;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class WcfHelpersTests
    {
        [Fact]
        public void CopyOfAPinMarkedForDeletionStillNeedsAServiceUpdate()
        {
            WcfEmployeePin copy = WcfEmployeePin.CreateDeleteDefault(5).Copy();

            Assert.True(copy.Delete);
            Assert.True(copy.NeedsServiceUpdate);
        }

        [Fact]
        public void DescendantsOfAKitIncludeALinkToAChildNotYetCreated()
        {
            var links = new List<WcfToolsParentChild>
            {
                new WcfToolsParentChild(1, 2, null),
                new WcfToolsParentChild(1, null, null),
                new WcfToolsParentChild(2, 3, null)
            };

            List<WcfToolsParentChild> family = links.GetFamily(1);

            Assert.Equal(new int?[] { 2, null, 3 }, family.Select(tpc => tpc.ChildId).ToArray());
        }
    }
}
