using global::ToolControlSystem;
using Xunit;

namespace Tests.ToolControlSystem
{
    public class SaltedHasherTests
    {
        [Fact]
        public void HashIsSameForSameInputAndSaltAndDiffersForAnotherSalt()
        {
            string salt = SaltedHasher.GetSalt();
            string otherSalt = SaltedHasher.GetSalt();

            string hash = SaltedHasher.GetHash("secret", salt);

            Assert.Equal(hash, SaltedHasher.GetHash("secret", salt));
            Assert.NotEqual(hash, SaltedHasher.GetHash("secret", otherSalt));
        }
    }
}
