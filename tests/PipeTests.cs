using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading.Tasks;
using libUtilCommon;
using Xunit;

namespace libUtilCommon.Tests
{
    public class PipeTests
    {
        private readonly BlockingCollection<(IOfcPipeEventObject Event, bool Completed)> m_events =
            new BlockingCollection<(IOfcPipeEventObject, bool)>();

        private InternalOfcPipeServer StartServer(string pipeName, object userObject)
        {
            var server = new InternalOfcPipeServer(pipeName, e => m_events.Add((e, e.IsEventCompleted())), userObject);
            server.Start();
            return server;
        }

        private (IOfcPipeEventObject Event, bool Completed) NextEvent()
        {
            Assert.True(m_events.TryTake(out var received, 10000), "no read event arrived");
            return received;
        }

        private static COfcPipeClient Connected(string pipeName)
        {
            var client = new COfcPipeClient(pipeName);
            Assert.True(client.Connect(5000));
            return client;
        }

        [Fact]
        public async Task ClientMessagesArriveWholeInTheHandler()
        {
            string pipeName = "ofc-test-" + Guid.NewGuid().ToString("N");
            var user = new object();
            var server = StartServer(pipeName, user);
            try
            {
                var writer = new CSerializer(2);
                writer.Put(5).PutStdWString("hello");
                var client = Connected(pipeName);
                client.WriteBytes(writer.SerializeToBuffer());
                client.Close();
                client.Close();

                var (first, completed) = NextEvent();
                Assert.True(completed);
                Assert.Same(user, first.GetUserObject());
                Assert.Same(server, first.GetPipeSrvInstance());
                new CSerializer(first.GetReceiveData()).Get(out int v).GetStdWString(out string s);
                Assert.Equal((5, "hello"), (v, s));
                Assert.True(System.Threading.SpinWait.SpinUntil(() => !first.IsEventCompleted(), 5000));

                var asyncClient = Connected(pipeName);
                await asyncClient.WriteBytesAsync(new byte[] { 1, 2, 3 });
                asyncClient.Close();
                var (second, _) = NextEvent();
                Assert.NotSame(first, second);
                Assert.Equal(new byte[] { 1, 2, 3 }, second.GetReceiveData());
            }
            finally
            {
                server.Close();
            }
        }

        [Fact]
        public void ConnectFailsWithoutAListeningServer()
        {
            string pipeName = "ofc-test-" + Guid.NewGuid().ToString("N");
            Assert.False(new COfcPipeClient(pipeName).Connect(1000));

            var server = StartServer(pipeName, null);
            Connected(pipeName).Close();
            server.Close();
            Assert.False(new COfcPipeClient(pipeName).Connect(1000));
        }

        [Fact]
        public void LongMessagesAndConcurrentClientsEachGetTheirOwnEvent()
        {
            string pipeName = "ofc-test-" + Guid.NewGuid().ToString("N");
            var server = StartServer(pipeName, null);
            try
            {
                byte[] longMessage = Enumerable.Range(0, 3 * OfcPipeConst.PIP_BUFFER_SIZE_FOR_READ + 5).Select(i => (byte)i).ToArray();
                var a = Connected(pipeName);
                var b = Connected(pipeName);
                a.WriteBytes(longMessage);
                b.WriteBytes(new byte[] { 7 });
                b.Close();
                a.Close();

                var received = new[] { NextEvent().Event, NextEvent().Event }.OrderBy(e => e.GetReceiveDataSize()).ToArray();
                Assert.Equal(new byte[] { 7 }, received[0].GetReceiveData());
                Assert.Equal(longMessage, received[1].GetReceiveData());
                Assert.Equal(longMessage.Length, received[1].GetReceiveDataSize());
            }
            finally
            {
                server.Close();
            }
        }
    }
}
