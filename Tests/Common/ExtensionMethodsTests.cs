using System;
using Common;
using Xunit;

namespace Tests.Common
{
    public class ExtensionMethodsTests
    {
        [AttributeUsage(AttributeTargets.Property)]
        private class ExcludeFromStringCleanupAttribute : Attribute { }

        private class Item
        {
            public string Name { get; set; }
            [ExcludeFromStringCleanup]
            public string Password { get; set; }
        }

        [Fact]
        public void CleanUpStringPropertiesTrimsAllButExcludedProperties()
        {
            var item = new Item { Name = "  tool ", Password = " secret " };

            item.CleanUpStringProperties();

            Assert.Equal("tool", item.Name);
            Assert.Equal(" secret ", item.Password);
        }
    }
}
