/*
 * Checks that a keep-alive server registered with a controller runs its timeout callback only once
 * the controller stops resetting it, and that a callback that throws does not stop the server from
 * firing again.
 */
using System;
using System.Threading;
using Solnerel.KeepAlive;
using Xunit;

namespace Utilities.Tests
{
    public class KeepAliveTests
    {
        [Fact]
        public void ServerFiresWhenNotResetAndNotWhileReset()
        {
            using var fired = new ManualResetEventSlim();
            var controller = new KeepAliveController<string, string>();
            // Both periods are 300 ms, and the callback only sets the event that the test waits
            // on.
            var server = new KeepAliveServer<string>(TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(300), info => fired.Set(), "rx-1");
            controller.StartKeepAlive("rx-1", server);

            // Keep-alives arriving in time hold the timeout off.
            for (int i = 0; i < 4; i++)
            {
                Thread.Sleep(100);
                // A call with the registered id and no server counts as a keep-alive; four of
                // them, 100 ms apart, span 400 ms, which is past one 300 ms period.
                controller.StartKeepAlive("rx-1", null);
            }
            Assert.False(fired.IsSet);

            Assert.True(fired.Wait(TimeSpan.FromSeconds(2)));
            controller.StopKeepAlive("rx-1");
        }

        [Fact]
        public void ServerFiresAgainAfterCallbackThrows()
        {
            int calls = 0;
            using var firedAgain = new ManualResetEventSlim();
            using var server = new KeepAliveServer<string>(TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(100),
                info => { if (Interlocked.Increment(ref calls) == 1) throw new InvalidOperationException(); firedAgain.Set(); }, "rx-2");

            Assert.True(firedAgain.Wait(TimeSpan.FromSeconds(3)));
        }
    }
}
