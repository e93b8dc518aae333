// Stand-in for the bus's servers (none is in the repository): a balancer and one game server on
// 127.0.0.1, speaking the bus's framing (a little-endian int32 length, then a MessagePacket
// written by the project's own CompactSerializer with CoreMessages' schemas). The balancer answers
// ProxyRequest with ProxyResponse listing the game server; the game server greets with Welcome2,
// echoes any other message, closes on DisconnectRequest and answers ClientReconnect with
// ReconnectResponse. It prints what it receives.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Zero.Bus;
using Zero.Core;
using Zero.Core.IO;
using Zero.Core.Serialization;

namespace Balancer
{
    /// <summary>
    /// Runs two loopback listeners whose accept loops, begun by Start, give each connection its own
    /// thread-pool task. The port properties read the bound endpoint, so with the default port 0
    /// they give the real port only after Start. Read yields one packet per length-prefixed frame,
    /// recording it under a lock, and ends quietly on a short read or socket error, which is how
    /// DropPlayers and Dispose end each game loop. Each game connection adds a session keyed by its
    /// remote port that is never removed, so any client seen before can reconnect unless
    /// RefuseReconnect is set.
    /// </summary>
    public class BalancerServer : IDisposable
    {
        public const int GameId = 1;
        private readonly CompactSerializer _serializer = new CompactSerializer(new ZMemoryStreamFactory(), new BufferAllocator());
        private readonly TcpListener _balancer;
        private readonly TcpListener _game;
        private readonly List<TcpClient> _players = new List<TcpClient>();
        private readonly HashSet<string> _sessions = new HashSet<string>();

        public BalancerServer(int balancerPort = 0, int gamePort = 0)
        {
            new CoreMessages(_serializer);
            _balancer = new TcpListener(IPAddress.Loopback, balancerPort);
            _game = new TcpListener(IPAddress.Loopback, gamePort);
        }

        public int BalancerPort => ((IPEndPoint)_balancer.LocalEndpoint).Port;
        public int GamePort => ((IPEndPoint)_game.LocalEndpoint).Port;

        /// <summary>When set, a reconnecting client is told its session is gone (Error -1).</summary>
        public bool RefuseReconnect { get; set; }

        public Action<string> Log = Console.WriteLine;

        /// <summary>Every message received, in order, as (server, message).</summary>
        public readonly List<(string Server, object Message)> Received = new List<(string, object)>();

        public BalancerServer Start()
        {
            _balancer.Start();
            _game.Start();
            Accept(_balancer, ServeBalancer);
            Accept(_game, ServeGame);
            return this;
        }

        /// <summary>Drops every player's link, as a network failure would.</summary>
        public void DropPlayers()
        {
            lock (_players)
            {
                foreach (var player in _players)
                    player.Client?.Close(0);
                _players.Clear();
            }
        }

        public void Dispose()
        {
            _balancer.Stop();
            _game.Stop();
            DropPlayers();
        }

        private static void Accept(TcpListener listener, Action<TcpClient> serve)
        {
            Task.Run(async () =>
            {
                while (true)
                {
                    TcpClient client;
                    try { client = await listener.AcceptTcpClientAsync(); }
                    catch (Exception) { return; }
                    _ = Task.Run(() => serve(client));
                }
            });
        }

        private void ServeBalancer(TcpClient client)
        {
            using (client)
            {
                foreach (var packet in Read(client, "balancer"))
                    if (packet.Message is ProxyRequest)
                        Write(client, new ProxyResponse { ProxyDetails = { new GameProxyDetail { GameId = GameId, IpAddress = "127.0.0.1", Port = GamePort } } });
            }
        }

        private void ServeGame(TcpClient client)
        {
            lock (_players)
                _players.Add(client);
            var session = "127.0.0.1:" + ((IPEndPoint)client.Client.RemoteEndPoint).Port;
            lock (_sessions)
                _sessions.Add(session);
            using (client)
            try
            {
                Write(client, new Welcome2 { Address = "127.0.0.1", Port = ((IPEndPoint)client.Client.RemoteEndPoint).Port });
                foreach (var packet in Read(client, "game"))
                {
                    switch (packet.Message)
                    {
                        case DisconnectRequest _:
                            return;
                        case ClientReconnect reconnect:
                            bool known;
                            lock (_sessions)
                                known = _sessions.Contains(reconnect.Address + ":" + reconnect.Port);
                            Write(client, new ReconnectResponse { Error = known && !RefuseReconnect ? 0 : -1 });
                            break;
                        default:
                            Write(client, packet.Message, packet.Application);
                            break;
                    }
                }
            }
            finally
            {
                lock (_players)
                    _players.Remove(client);
            }
        }

        private IEnumerable<MessagePacket> Read(TcpClient client, string server)
        {
            var stream = client.GetStream();
            var header = new byte[4];
            while (true)
            {
                byte[] body;
                try
                {
                    if (!ReadExactly(stream, header))
                        yield break;
                    body = new byte[BitConverter.ToInt32(header, 0)];
                    if (!ReadExactly(stream, body))
                        yield break;
                }
                catch (Exception)
                {
                    yield break;
                }
                var packet = (MessagePacket)_serializer.Read(new MemoryStream(body));
                lock (Received)
                    Received.Add((server, packet.Message));
                Log(server + " received " + Describe(packet.Message) + " for application " + packet.Application);
                yield return packet;
            }
        }

        private static bool ReadExactly(Stream stream, byte[] buffer)
        {
            var read = 0;
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n == 0)
                    return false;
                read += n;
            }
            return true;
        }

        private void Write(TcpClient client, object message, int application = 0)
        {
            var body = new MemoryStream();
            _serializer.Write(body, new MessagePacket { Message = message, Application = application });
            var frame = BitConverter.GetBytes((int)body.Length).Concat(body.ToArray()).ToArray();
            try
            {
                lock (client)
                    client.GetStream().Write(frame, 0, frame.Length);
            }
            catch (Exception) { }
        }

        private static string Describe(object message) =>
            message.GetType().Name + " " + string.Join(", ", message.GetType().GetProperties().Select(p => p.Name + "=" + p.GetValue(message)));
    }
}
