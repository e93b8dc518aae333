/*
 * Drives the message bus end to end: each test builds a kernel from IOModule, a BusModule aimed at
 * a loopback BalancerServer, and a ConnectionComponent bound as the engine component, then checks
 * what the server received or logged. xUnit makes a new instance per test, so every test gets its
 * own server and kernel, and Dispose tears both down. Connect is the shared setup for the
 * networked tests: load the component, name the game on the bus, then poll until the link runs.
 * The last two tests bypass the kernel's connection and wrap a raw loopback socket in
 * NetworkConnection, exchanging length-prefixed frames by hand.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Balancer;
using Xunit;
using Zero.Bus;
using Zero.Core.IO;
using Zero.Core.Kernel;
using Zero.Core.Serialization;
using Zero.Games.Engine;

namespace Zero.Games.Tests
{
    /// <summary>The bus job, through BusModule as the kernel joins it, against the balancer stand-in.</summary>
    public sealed class BusTests : IDisposable
    {
        /// <summary>
        /// Start returns the server itself, so it is already listening when the constructor builds
        /// a kernel pointed at BalancerPort; the empty Log drops output until a test installs its
        /// own.
        /// </summary>
        private readonly BalancerServer _server = new BalancerServer { Log = _ => { } }.Start();
        private readonly IKernel _kernel;
        private readonly IBus _bus;
        private readonly IEngineComponent _connection;

        public BusTests()
        {
            _kernel = new DefaultKernel().Configure(
                new IOModule(),
                new BusModule(new IPEndPoint(IPAddress.Loopback, _server.BalancerPort)),
                new InlineModule(b => b.Bind<IEngineComponent, ConnectionComponent>().InSingletonScope()));
            // Platform.Kernel is static, so each new test instance overwrites the kernel the
            // previous one set.
            Platform.Kernel = _kernel;
            _bus = _kernel.Get<IBus>();
            _connection = _kernel.Get<IEngineComponent>();
        }

        public void Dispose()
        {
            _kernel.Dispose();
            _server.Dispose();
        }

        /// <summary>
        /// Polls every 20 ms and fails once the deadline has passed with the condition still false;
        /// the condition is tested first, so one that turns true on the last poll still passes. The
        /// default 10 s gives about 500 polls.
        /// </summary>
        private static void WaitFor(Func<bool> condition, int seconds = 10)
        {
            var deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                Assert.True(DateTime.UtcNow < deadline, "timed out");
                Thread.Sleep(20);
            }
        }

        private ConnectionStatus Status => _kernel.Get<IConnectionFactory>().Status;

        /// <summary>
        /// The server appends to Received from its own threads, so the list is locked while it is
        /// copied into an array the test can read afterwards.
        /// </summary>
        private T[] ReceivedByServer<T>()
        {
            lock (_server.Received)
                return _server.Received.Select(r => r.Message).OfType<T>().ToArray();
        }

        /// <summary>Load joins the bus: schemas, then the balancer, then the game named by "system.application".</summary>
        private void Connect()
        {
            _connection.Load();
            _bus.Publish("system.application", BalancerServer.GameId);
            // Publishing only names the game; the link comes up asynchronously, so the status is
            // polled.
            WaitFor(() => Status == ConnectionStatus.Running);
        }

        [Fact]
        public void LocalPublishSubscribe_ByTopicAndByType()
        {
            var topics = new ConcurrentQueue<object>();
            // Subcribe returns an action that removes the handler; after it runs, 4 is not
            // delivered, and "other" never reaches this topic, leaving only 3.
            var unsubscribe = _bus.Subcribe("score", topics.Enqueue);
            _bus.Publish("score", 3);
            unsubscribe();
            _bus.Publish("score", 4);
            _bus.Publish("other");
            Assert.Equal(new object[] { 3 }, topics);

            Welcome2 typed = null;
            // This unsubscriber is discarded, so the handler lives until the kernel is disposed;
            // the plain Welcome must not reach it, so Port stays 7.
            _bus.Subcribe<Welcome2>(m => typed = m);
            _bus.PublishMessage(new Welcome2 { Port = 7 });
            _bus.PublishMessage(new Welcome());
            Assert.Equal(7, typed.Port);
        }

        [Fact]
        public void Setup_GoesThroughTheBalancer_ToTheGameServer_AndSendsToThatApplication()
        {
            Connect();
            Assert.Single(ReceivedByServer<ProxyRequest>());

            var echoed = new ConcurrentQueue<Welcome>();
            _bus.Subcribe<Welcome>(echoed.Enqueue);
            // The game server echoes a Welcome, so a Send shows up as a Welcome on the local bus;
            // the last receipt the server recorded must be tagged "game".
            _bus.Send(new Welcome());
            WaitFor(() => echoed.Count == 1);
            lock (_server.Received)
                Assert.Equal("game", _server.Received.Last().Server);
            Assert.Equal(BalancerServer.GameId, ApplicationOfLastSend());
        }

        /// <summary>
        /// Swaps the server's Log for a parser that takes the last word of a "game received Welcome
        /// " line as the application id, sends one Welcome and waits for it. The wait ends on a
        /// nonzero value, so an id of 0 would time out, and the new Log stays for the rest of the
        /// test.
        /// </summary>
        private int ApplicationOfLastSend()
        {
            var application = 0;
            _server.Log = line => { if (line.StartsWith("game received Welcome ")) application = int.Parse(line.Split(' ').Last()); };
            _bus.Send(new Welcome());
            WaitFor(() => application != 0);
            return application;
        }

        [Fact]
        public void DroppedLink_ReconnectsWithClientReconnect()
        {
            Connect();
            var responses = new ConcurrentQueue<ReconnectResponse>();
            _bus.Subcribe<ReconnectResponse>(responses.Enqueue);

            // DropPlayers cuts the link from the server side; the client must send exactly one
            // ClientReconnect, get a ReconnectResponse with Error 0 and return to Running, with a
            // longer limit than the default 10 s.
            _server.DropPlayers();
            WaitFor(() => responses.Count == 1, 15);
            Assert.Equal(0, responses.Single().Error);
            Assert.Single(ReceivedByServer<ClientReconnect>());
            WaitFor(() => Status == ConnectionStatus.Running);
        }

        [Fact]
        public void DisconnectRequest_ClosedCleanlyByTheServer_IsADroppedLink()
        {
            Connect();
            var reconnecting = new ConcurrentQueue<object>();
            _bus.Subcribe("system.connection.reconnect", reconnecting.Enqueue);
            // The server closes the link cleanly after a DisconnectRequest, yet the client must
            // treat it as a drop and announce "system.connection.reconnect".
            _bus.Send(new DisconnectRequest());
            WaitFor(() => reconnecting.Count == 1);
        }

        [Fact]
        public void RefusedReconnect_ResetsTheState()
        {
            Connect();
            var disconnected = new ConcurrentQueue<object>();
            _bus.Subcribe("system.connection.disconnect", disconnected.Enqueue);
            // With reconnects refused, a drop must end in one "system.connection.disconnect" and
            // the Disconnect status.
            _server.RefuseReconnect = true;

            _server.DropPlayers();
            WaitFor(() => disconnected.Count == 1, 15);
            Assert.Equal(ConnectionStatus.Disconnect, Status);
        }

        [Fact]
        public void Dispose_StopsTheConnection()
        {
            Connect();
            // Checked without polling: Dispose must have set Disconnect by the time it returns.
            _connection.Dispose();
            Assert.Equal(ConnectionStatus.Disconnect, Status);
        }

        [Fact]
        public void Framing_SeveralFramesInOneRead_AndAFrameSplitAcrossReads()
        {
            // CoreMessages is built only for what its constructor does to the serializer; the
            // instance is dropped.
            var serializer = _kernel.Get<CompactSerializer>();
            new CoreMessages(serializer);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            socket.Connect((IPEndPoint)listener.LocalEndpoint);
            using (var peer = listener.AcceptTcpClient())
            using (new NetworkConnection(socket, serializer, _bus))
            {
                var received = new ConcurrentQueue<Welcome2>();
                _bus.Subcribe<Welcome2>(received.Enqueue);
                // A frame is the 4-byte body length from BitConverter, in this machine's byte
                // order, followed by the serialized MessagePacket.
                byte[] Frame(int port)
                {
                    var body = new MemoryStream();
                    serializer.Write(body, new MessagePacket { Message = new Welcome2 { Address = "a", Port = port } });
                    return BitConverter.GetBytes((int)body.Length).Concat(body.ToArray()).ToArray();
                }

                var stream = peer.GetStream();
                // Both frames go out in one write, so the reader must split one read into two
                // messages.
                var two = Frame(1).Concat(Frame(2)).ToArray();
                stream.Write(two, 0, two.Length);
                WaitFor(() => received.Count == 2);

                var split = Frame(3);
                // Three bytes are fewer than the length prefix itself, so the reader must hold a
                // partial header; during the 200 ms pause nothing may be delivered, and the count
                // stays 2 until the rest arrives.
                stream.Write(split, 0, 3);
                stream.Flush();
                Thread.Sleep(200);
                Assert.Equal(2, received.Count);
                stream.Write(split, 3, split.Length - 3);
                WaitFor(() => received.Count == 3);
                Assert.Equal(new[] { 1, 2, 3 }, received.Select(w => w.Port));
            }
            listener.Stop();
        }

        [Fact]
        public void Sending_APacketThatDoesNotFitAfterTheBatch_LeadsTheNext()
        {
            var serializer = _kernel.Get<CompactSerializer>();
            new CoreMessages(serializer);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            // Small buffers at both ends, so that packets queue while the peer does not read.
            listener.Server.ReceiveBufferSize = 4096;
            listener.Start();
            var socket = new Socket(SocketType.Stream, ProtocolType.Tcp) { SendBufferSize = 4096 };
            socket.Connect((IPEndPoint)listener.LocalEndpoint);
            using (var peer = listener.AcceptTcpClient())
            using (var connection = new NetworkConnection(socket, serializer, _bus))
            {
                // About 4 KB, then about 5 KB: the second does not fit in the 8 KB buffer after the first.
                for (var i = 0; i < 40; i++)
                    connection.Send(new Welcome2 { Address = new string(i % 2 == 0 ? 'a' : 'b', i % 2 == 0 ? 4000 : 5000), Port = i });
                // Reading starts only after all 40 sends are queued; the ports must come back as 0
                // to 39 in order, so no packet is lost or reordered when one does not fit behind
                // the batch before it.
                var stream = peer.GetStream();
                // The timeout makes a stalled sender fail the test instead of hanging it;
                // ReadExactly throws if the stream ends before the buffer is full.
                stream.ReadTimeout = 10000;
                var ports = new List<int>();
                var length = new byte[4];
                while (ports.Count < 40)
                {
                    stream.ReadExactly(length);
                    var body = new byte[BitConverter.ToInt32(length)];
                    stream.ReadExactly(body);
                    // Each body is one serialized MessagePacket whose Welcome2 carries its send
                    // index as Port.
                    ports.Add(((Welcome2)((MessagePacket)serializer.Read(new MemoryStream(body))).Message).Port);
                }
                Assert.Equal(Enumerable.Range(0, 40), ports);
            }
            listener.Stop();
        }
    }
}
