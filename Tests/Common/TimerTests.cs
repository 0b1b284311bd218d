using System.Diagnostics;
using System.Threading;
using Common.Timers;
using Xunit;

namespace Tests.Common
{
    public class TimerTests
    {
        [Fact]
        public void OneShotTimerFiresOnceAfterItsInterval()
        {
            int calls = 0;
            long firedAtMsecs = 0;
            var watch = Stopwatch.StartNew();
            using (var fired = new ManualResetEventSlim())
            using (var timer = new OneShotTimer(() => { firedAtMsecs = watch.ElapsedMilliseconds; Interlocked.Increment(ref calls); fired.Set(); }, 200))
            {
                timer.Start();
                Assert.True(timer.Enabled);

                Assert.True(fired.Wait(30000));
                Thread.Sleep(600);

                Assert.Equal(1, calls);
                Assert.True(firedAtMsecs >= 190, $"fired after {firedAtMsecs} ms");
                Assert.False(timer.Enabled);
            }
        }

        [Fact]
        public void StoppedOneShotTimerDoesNotFire()
        {
            int calls = 0;
            using (var timer = new OneShotTimer(() => Interlocked.Increment(ref calls), 200))
            {
                timer.Start();
                timer.Stop();
                Thread.Sleep(500);

                Assert.Equal(0, calls);
            }
        }
    }
}
