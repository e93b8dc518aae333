/*
 * Maps CLR types to the serializer's raw kinds and default wire types, and converts decoded
 * integers back to typed values. CompactSerializer calls GetRawType to choose between the
 * primitive, string and compound paths. It calls GetWireType to pick an encoding when none is set.
 * FromUInt or FromULong turns an integer it has read into the member's type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zero.Core.Serialization {
    static class TypeHelpers {
        /// <summary>
        /// Filled once by the static constructor and only read afterwards.
        /// </summary>
        static readonly Dictionary<Type,RawDataType> _map=new Dictionary<Type, RawDataType>();
        static TypeHelpers() {
            _map[typeof(bool)]=RawDataType.Bool;
            _map[typeof (byte)] = RawDataType.Byte;
            _map[typeof(int)] = RawDataType.Int;
            _map[typeof(long)] = RawDataType.Long;
            _map[typeof(float)] = RawDataType.Float;
            _map[typeof(double)] = RawDataType.Double;
            _map[typeof(sbyte)] = RawDataType.SByte;
            _map[typeof(uint)] = RawDataType.UInt;
            _map[typeof(ulong)] = RawDataType.ULong;
            _map[typeof(string)] = RawDataType.String;
            _map[typeof(DateTime)] = RawDataType.DateTime;            
            _map[typeof(short)] = RawDataType.Short;
            _map[typeof(ushort)] = RawDataType.UShort;
        }
        /// <summary>
        /// Narrowing casts keep the low bits, so 0x1FF as Byte gives 255. Float reinterprets the
        /// bits rather than converting the number, DateTime treats the value as ticks, and Bool is
        /// true for any nonzero value. Double is not handled here and throws.
        /// </summary>
        public static object FromUInt(this uint value,RawDataType type) {
            switch(type) {
                case RawDataType.Byte:
                    return (byte) value;
                case RawDataType.SByte:
                    return (sbyte) value;                
                case RawDataType.ULong:
                    return (ulong) value;                
                case RawDataType.Long:                    
                    return (long) value;
                case RawDataType.Int:
                    return (int) value;
                case RawDataType.UInt:
                    return value;
                case RawDataType.DateTime:
                    return new DateTime(value);
                case RawDataType.UShort:
                    return (ushort)value;
                case RawDataType.Short:
                    return (short) value;
                case RawDataType.Bool:
                    return value != 0;
                case RawDataType.Float:
                    return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                default:
                    throw new NotSupportedException("{0} is not supported by FromUInt".FormatWith(type));
            }                        
        }
        /// <summary>
        /// Applies the same conversions as FromUInt to 64-bit input and adds Double. Float reads
        /// the first four bytes in machine order, which on little-endian machines are the low half
        /// that WriteFixed64 fills. Unknown kinds return the raw ulong.
        /// </summary>
        public static object FromULong(this ulong value, RawDataType type) {
            switch(type) {
                case RawDataType.Byte:
                    return (byte)value;
                case RawDataType.SByte:
                    return (sbyte)value;
                case RawDataType.ULong:
                    return value;
                case RawDataType.Long:
                    return (long)value;
                case RawDataType.Int:
                    return (int)value;
                case RawDataType.UInt:
                    return (uint) value;
                case RawDataType.DateTime:
                    return new DateTime((long) value);
                case RawDataType.UShort:
                    return (ushort)value;
                case RawDataType.Short:
                    return (short)value;
                case RawDataType.Bool:
                    return value != 0;
                case RawDataType.Float:
                    return BitConverter.ToSingle(BitConverter.GetBytes(value), 0);
                case RawDataType.Double:
                    return BitConverter.ToDouble(BitConverter.GetBytes(value), 0);
                default:
                    return value;
            }                
        }
        /// <summary>
        /// A type found in the map wins over the array and list checks. Anything unmapped that is
        /// neither an array nor an IList is treated as a registered model.
        /// </summary>
        public static RawDataType GetRawType(this Type type) {
            RawDataType val;
            if(!_map.TryGetValue(type, out val)) {                
                if(type.IsArray)
                    return RawDataType.Array;
                // Any IList that is not an array counts as a list; ReadList and WriteList take the
                // element type from its first generic argument.
                if(typeof (IList).IsAssignableFrom(type))
                    return RawDataType.List;
                val= RawDataType.Complex;
            }
            return val;
        }
        /// <summary>
        /// forceVariant turns the 64- and 32-bit kinds into varints. One- and two-byte kinds are
        /// always varints, and everything else, including strings and compound types, is
        /// length-delimited. CompactSerializer calls this without forceVariant, so a long defaults
        /// to Fixed64 and an int to Fixed32.
        /// </summary>
        public static WireType GetWireType(this Type type,bool forceVariant=false) {
            if(type == typeof (long) || type == typeof (ulong) || type == typeof (double)||type==typeof(DateTime))
                return forceVariant ? 
                    WireType.Variant : WireType.Fixed64;
            if(type == typeof (int) || type == typeof (uint) || type == typeof(float)) 
                return forceVariant ? 
                WireType.Variant : WireType.Fixed32;
            if(type == typeof (byte) || type == typeof (sbyte) 
                || type == typeof (bool) || type == typeof (ushort) || type == typeof(short))
                return WireType.Variant;
            return WireType.LengthDelimited;
        }
    }
}
