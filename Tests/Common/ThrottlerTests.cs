using System.Threading;
using Common;
using Xunit;

namespace Tests.Common
{
    public class ThrottlerTests
    {
        [Fact]
        public void RequestsWithinTheIntervalGiveOneLaterRun()
        {
            int runs = 0;
            using (var throttler = new Throttler(() => Interlocked.Increment(ref runs), 400))
            {
                throttler.RequestAction();
                Thread.Sleep(150);
                Assert.Equal(1, runs);

                throttler.RequestAction();
                throttler.RequestAction();
                throttler.RequestAction();
                Thread.Sleep(100);
                Assert.Equal(1, runs);

                Thread.Sleep(800);
                Assert.Equal(2, runs);
            }
        }
    }
}
