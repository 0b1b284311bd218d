using System.Collections.Generic;
using System.Threading;
using Common.Timers;
using Xunit;

namespace Tests.Common
{
    public class ProgressTimerTests
    {
        [Fact]
        public void ProgressTimerTicksEachSecondLeftThenExpiresOnce()
        {
            var ticks = new List<int>();
            int expired = 0;
            using (var done = new ManualResetEventSlim())
            using (var timer = new ProgressTimer(() => { Interlocked.Increment(ref expired); done.Set(); }, 3, s => { lock (ticks) ticks.Add(s); }))
            {
                timer.Start();

                Assert.True(done.Wait(10000));
                Thread.Sleep(1500);

                Assert.Equal(new List<int> { 2, 1 }, ticks);
                Assert.Equal(1, expired);
            }
        }

        [Fact]
        public void StoppedProgressTimerNeverExpires()
        {
            int expired = 0;
            using (var timer = new ProgressTimer(() => Interlocked.Increment(ref expired), 1, null))
            {
                timer.Start();
                timer.Stop();
                Thread.Sleep(1500);

                Assert.Equal(0, expired);
            }
        }
    }
}
