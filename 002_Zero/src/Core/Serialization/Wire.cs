/*
 * Declares the wire encodings and raw value kinds the serializer distinguishes.
 */
namespace Zero.Core.Serialization {
    internal enum WireType {
        /// <summary>
        /// Values follow the Protocol Buffers wire-type numbers; None is 99, outside that set.
        /// </summary>
        None = 99,
        Variant = 0,
        Fixed32 = 5,
        Fixed64 = 1,
        LengthDelimited = 2,
    }

    internal enum RawDataType {
        Byte,
        SByte,
        Short,
        UShort,
        Int,
        UInt,
        Long,
        ULong,
        DateTime,
        Float,
        Double,
        Bool,
        Blob,
        String,
        List,
        Array,
        Complex,
    }
}
