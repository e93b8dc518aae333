/*
 * Lists the three delivery guarantees a message bus protocol can request.
 */
namespace Zero.Bus.Protocols {
    internal enum QualityOfService {
        AtMostOnce,
        AtLeastOnce,
        ExactlyOnce,
    }
}
