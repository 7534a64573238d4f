using System.Linq;
using System.Threading;
using FastConnectAPISupport;
using Xunit;

namespace Dazzle.Tests
{
    public class FastConnectSupportTests
    {
        [Theory]
        [InlineData(0, @"Local\CTX_SSON_NORECONNECTION", @"Local\CTX_SSON_RECONNECTION")]
        [InlineData(2, @"Local\CTX_SSON_RECONNECTION", @"Local\CTX_SSON_NORECONNECTION")]
        public void SessionCountSignalsItsEvent(int sessionCount, string signalled, string other)
        {
            bool created;
            using (var listener = new EventWaitHandle(false, EventResetMode.ManualReset, signalled, out created))
            using (var otherListener = new EventWaitHandle(false, EventResetMode.ManualReset, other, out created))
            using (var trace = new TraceCapture())
            {
                // An earlier call's event stays signalled in this process.
                listener.Reset();
                otherListener.Reset();

                FastConnectSupport.InitialiseFCIsReconnectInProgressSessionSupport(sessionCount);

                Assert.True(listener.WaitOne(0));
                Assert.False(otherListener.WaitOne(0));
                // The event already existed, since the listener made it first.
                Assert.DoesNotContain(trace.Lines, l => l.Contains("ERROR"));
            }
        }

        [Theory]
        [InlineData(0, @"Local\CTX_SSON_NORECONNECTION")]
        [InlineData(2, @"Local\CTX_SSON_RECONNECTION")]
        public void EventStaysSignalledForALaterListener(int sessionCount, string signalled)
        {
            using (var trace = new TraceCapture())
            {
                FastConnectSupport.InitialiseFCIsReconnectInProgressSessionSupport(sessionCount);

                Assert.DoesNotContain(trace.Lines, l => l.Contains("ERROR"));
            }

            bool created;
            using (var listener = new EventWaitHandle(false, EventResetMode.ManualReset, signalled, out created))
                Assert.True(listener.WaitOne(0));
        }
    }
}
