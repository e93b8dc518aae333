/*
 * Registers serialization schemas for the bus's core message types with a CompactSerializer, and
 * declares those types as plain property bags. Each schema pairs a numeric type id with numbered
 * fields, and the order of Add calls sets the field indexes. NetworkConnection reads and writes
 * every frame through the serializer as a MessagePacket, whose Message property carries one of
 * these or another payload. Some declared types or properties get no schema field here.
 */
using Zero.Core.Kernel;
using Zero.Core.Serialization;

namespace Zero.Bus
{
    /// <summary>
    /// One proxy entry, with an address and port, a game id and a construction flag; ProxyResponse
    /// carries a list of them.
    /// </summary>
    public class GameProxyDetail
    {
        public long GameId { get; set; }
        public bool IsUnderConstruction { get; set; }
        public string IpAddress { get; set; }
        public int Port { get; set; }
    }

    public class CoreMessages
    {
        private readonly CompactSerializer _serializer;

        public CoreMessages(CompactSerializer serializer)
        {
            _serializer = serializer;
            // MessagePacket takes type id 0, with Application, ConsumerId, Message and PublisherId
            // as fields 0 to 3. MessageType is not given a field in this schema.
            _serializer.Add(new SchemaBuilder<MessagePacket>()
                .Id(0)
                .Add(m => m.Application, 0, true)
                .Add(m => m.ConsumerId, 1, true)
                .Add(m => m.Message, 2, true)
                .Add(m => m.PublisherId, 3, true)
                .Done());

            // GameProxyDetail is registered with id 1, so it can appear inside
            // ProxyResponse.ProxyDetails.
            _serializer.Add(new SchemaBuilder<GameProxyDetail>()
                .Id(1)
                .Add(m => m.IpAddress, 0, true)
                .Add(m => m.Port, 1, true)
                .Add(m => m.GameId, 2, true)
                .Add(m => m.IsUnderConstruction, 3, true)
                .Done());

            // The proxy handshake types use ids 100 to 102, and the reconnect group below uses 18
            // to 21. Each type registered here gets its own id.
            _serializer.Add(new SchemaBuilder<ProxyRequest>()
                .Id(100)
                .Add(m => m.ApplicationId, 0, true)
                .Add(m => m.CurrentVersion, 1, true)
                .Add(m => m.ParterId, 2, true)
                .Done());

            // Only ProxyDetails and UpdateUrl are fields here; NewMobileVersion has none in this
            // schema.
            _serializer.Add(new SchemaBuilder<ProxyResponse>()
                .Id(101)
                .Add(m => m.ProxyDetails, 0, true)
                .Add(m => m.UpdateUrl, 1, true)
                .Done());

            // Welcome and DisconnectRequest have no fields, so the type id alone identifies the
            // message.
            _serializer.Add(new SchemaBuilder<Welcome>()
                .Id(102)
                .Done());

            _serializer.Add(new SchemaBuilder<DisconnectRequest>()
                .Id(18)
                .Done());

            _serializer.Add(new SchemaBuilder<ClientReconnect>()
                .Id(19)
                .Add(m => m.Address, 0, true)
                .Add(m => m.Port, 1, true)
                .Done());

            _serializer.Add(new SchemaBuilder<ReconnectResponse>()
                .Id(20)
                .Add(m => m.Error, 0, true)
                .Done());

            _serializer.Add(new SchemaBuilder<Welcome2>()
                .Id(21)
                .Add(m => m.Address, 0, true)
                .Add(m => m.Port, 1, true)
                .Done());
        }
    }

    public class MessagePacket
    {
        public const int MaxMessageTypes = 65536;

        public int ConsumerId { get; set; }

        public int PublisherId { get; set; }

        /// <summary>
        /// Set by nothing shown here, and not a field in the MessagePacket schema.
        /// </summary>
        public int MessageType { get; set; }

        public int Application { get; set; }

        /// <summary>
        /// The payload. Send wraps outgoing messages in this property, and ProcessReceivePackage
        /// publishes it on the bus after reading a frame.
        /// </summary>
        public object Message { get; set; }
    }

    public class ProxyRequest
    {
        public int ApplicationId { get; set; }
        public string CurrentVersion { get; set; }
        public int ParterId { get; set; }
    }

    public class ProxyResponse
    {
        /// <summary>
        /// An instance starts with an empty detail list and empty strings, not nulls.
        /// </summary>
        public ProxyResponse()
        {
            ProxyDetails = new System.Collections.Generic.List<GameProxyDetail>();
            NewMobileVersion = "";
            UpdateUrl = "";
        }

        public System.Collections.Generic.List<GameProxyDetail> ProxyDetails { get; set; }

        public string NewMobileVersion { get; set; }
        public string UpdateUrl { get; set; }
    }

    public class ClientReconnect
    {
        public string Address { get; set; }
        public int Port { get; set; }
    }

    public class ReconnectResponse
    {
        public int Error { get; set; }
    }

    public class Welcome2
    {
        public string Address { get; set; }
        public int Port { get; set; }
    }

    public class Welcome
    {
    }

    public class DisconnectRequest
    {
    }

    /// <summary>
    /// Ping and Pong get no schema in CoreMessages. Pong adds nothing and reuses Ref from Ping.
    /// </summary>
    public class Ping
    {
        public int Ref { get; set; }
    }

    public class Pong : Ping
    {
    }
}
