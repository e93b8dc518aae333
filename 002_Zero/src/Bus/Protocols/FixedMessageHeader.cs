/*
 * Declares message kinds numbered 0 to 14, covering connect, publish with acknowledgement stages,
 * subscribe, unsubscribe, ping and disconnect, plus a header class pairing a kind with a duplicate
 * flag and a QualityOfService level.
 */
namespace Zero.Bus.Protocols
{
    enum MessageType
    {
        // 0 is forbidden.
        Reserved    = 0,
        // 1
        Connect     = 1,
        // 2
        ConnectAck  = 2,
        // 3
        Publish     = 3,
        // 4
        PublishAck  = 4,
        // 5
        PublishReceived = 5,
        // 6
        PublishRelease  = 6,
        // 7
        PublishComplete = 7,
        Subcribe        = 8,
        SubcribeAck     = 9,
        UnSubcribe      = 10,
        UnSubcribeAck   = 11,
        PingRequest     = 12,
        PingResponse    = 13,
        Disconnect      = 14
    }

    class FixedMessageHeader
    {
        /// <summary>
        /// Value 0 is Reserved, so a header left at its default names no valid kind.
        /// </summary>
        public MessageType MessageType;
        public bool Duplicate;
        public QualityOfService QoS;
    }
}
