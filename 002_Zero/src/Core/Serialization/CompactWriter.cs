/*
 * Buffers encoded values in a byte array and writes them to a stream whenever the next value would
 * not fit. Integers go out either as little-endian fixed 4 or 8 bytes, or as varints. A varint
 * carries seven bits per byte, low group first, with the top bit marking that another byte
 * follows. The RawDataType overloads unbox a value and route it to the matching primitive overload
 * for CompactSerializer. Strings are written as UTF-8 with a varint byte length.
 */
using System;
using System.IO;
using System.Text;

namespace Zero.Core.Serialization {
    class CompactWriter:IDisposable {
        /// <summary>
        /// Holds either the supplied ZBuffer's raw array or a private 1024-byte array; _index
        /// counts the pending bytes in it.
        /// </summary>
        private readonly byte[] _buffer;
        private readonly Stream _stream;
        private ZBuffer _zBuffer;
        private int _index;

        public CompactWriter(Stream stream, ZBuffer buffer = null) {
            _stream = stream;
            _buffer = buffer == null ? new byte[1024] : buffer.Raws;
            _zBuffer = buffer;
        }
        

        /// <summary>
        /// Flushes pending bytes when the request would overrun the buffer. The size bytes then fit
        /// from index 0, provided size is no larger than the buffer.
        /// </summary>
        private void Demand(int size) {
            if(_index + size > _buffer.Length) {                
                Flush();
            }
        }

        public void WriteVariant(bool b) {
            Demand(1);
            _buffer[_index++] = (byte)(b?1:0);
        }
        /// <summary>
        /// The value 200 writes 0xC8 then 0x01. The value 5 writes 0x85, and the final mask clears
        /// its continuation bit to leave 0x05.
        /// </summary>
        public void WriteVariant(byte b) {
            Demand(2);
            _buffer[_index++] = (byte)((b & 0x7F) | 0x80);
            if(b >= 128)
                _buffer[_index++] = (byte)(b>> 7);
            _buffer[_index - 1] &= 0x7F;
        }
        public void WriteVariant(ushort x) {
            Demand(3);
            do {
                _buffer[_index++] = (byte)((x & 0x7F) | 0x80);
                x >>= 7;
            } while ( x > 0);
            _buffer[_index - 1] &= 0x7F;
        }
        /// <summary>
        /// Negative ints are reinterpreted as uint, so -1 takes five bytes.
        /// </summary>
        public void WriteVariant(int x) {            
            WriteVariant((uint)x);
        }
        /// <summary>
        /// Negative longs become large ulongs and take the full ten bytes.
        /// </summary>
        public void WriteVariant(long x) {
            WriteVariant((ulong)x);
        }
        /// <summary>
        /// Five bytes cover 32 bits at seven per byte. The value 300 is written as 0xAC 0x02: the
        /// low seven bits, 44, with the continuation bit set, then 2.
        /// </summary>
        public void WriteVariant(uint x) {
            Demand(5);
            do {
                _buffer[_index++] = (byte)((x & 0x7F) | 0x80u);
                x >>= 7;
            } while ( x != 0);
            _buffer[_index - 1] &= 0x7F;
        }
        /// <summary>
        /// Ten bytes cover 64 bits at seven per byte.
        /// </summary>
        public void WriteVariant(ulong x) {
            Demand(10);
            do {
                _buffer[_index++] = (byte)((x & 0x7F) | 0x80ul);
                x >>= 7;
            } while (x != 0);
            _buffer[_index - 1] &= 0x7F;
        }

        public void WriteFixed32(int x) {
            WriteFixed32((uint) x);
        }

        public void WriteFixed8(byte b) {
            Demand(1);
            _buffer[_index++] = b;
        }

        /// <summary>
        /// Little-endian: the least significant byte is written first.
        /// </summary>
        public void WriteFixed32(uint x) {
            Demand(4);
            _buffer[_index] = (byte) (x & 0xFF);
            _buffer[_index + 1] = (byte)((x >> 8)&0xFF);
            _buffer[_index + 2] = (byte)((x >> 16)&0xFF);
            _buffer[_index + 3] = (byte)((x >> 24)&0xFF);
            _index += 4;
        }

        public void WriteFixed64(ulong x) {
            Demand(8);
            _buffer[_index] = (byte)(x & 0xFF);
            _buffer[_index + 1] = (byte)((x >> 8)&0xFF);
            _buffer[_index + 2] = (byte)((x >> 16)&0xFF);
            _buffer[_index + 3] = (byte)((x >> 24)&0xFF);
            _buffer[_index + 4] = (byte)((x >> 32)&0xFF);
            _buffer[_index + 5] = (byte)((x >> 40)&0xFF);
            _buffer[_index + 6] = (byte)((x >> 48)&0xFF);
            _buffer[_index + 7] = (byte)((x >> 56)&0xFF);
            _index += 8;
        }

        /// <summary>
        /// Only hands the pending bytes to the stream; the stream itself is flushed in Dispose.
        /// </summary>
        public void Flush() {            
            _stream.Write(_buffer, 0, _index);
            _index = 0;
        }
        /// <summary>
        /// The length prefix counts UTF-8 bytes, not characters.
        /// </summary>
        public void WriteString(string value) {
            var encoding = Encoding.UTF8;
            var byteCount =encoding.GetByteCount(value);
            WriteVariant(byteCount);
            if(byteCount == 0) return;
            // Flushes first if the encoded string will not fit in the remaining space, so the
            // short path below always has room.
            Demand(byteCount);
            // Strings larger than the buffer are encoded in chunks of Length/6 chars and flushed
            // one by one. Each char takes at most 3 UTF-8 bytes, so a chunk always fits; the
            // encoder keeps a surrogate pair that a chunk boundary splits whole.
            if(byteCount > _buffer.Length) {
                var segLength = _buffer.Length/6;
                var encoder = encoding.GetEncoder();
                for(var i = 0; i < value.Length; i+=segLength) {
                    _index = encoder.GetBytes(value.AsSpan(i, Math.Min(segLength, value.Length - i)), _buffer, i + segLength >= value.Length);
                    Flush();
                }
            }
            else {
                _index += encoding.GetBytes(value, 0, value.Length, _buffer, _index);
            }
        } 
        /// <summary>
        /// Pending bytes are flushed, the stream is flushed and the buffer is released only when a
        /// ZBuffer was supplied; with the private array nothing is written here. Clearing the field
        /// makes a second Dispose do nothing.
        /// </summary>
        public void Dispose() {
            if(_zBuffer != null) {
                Flush();
                _stream.Flush();
                _zBuffer.Dispose();
                _zBuffer = null;
            }                
        }

        /// <summary>
        /// Demand flushes pending bytes first, so a block too large for the buffer can go straight
        /// to the stream without reordering the output.
        /// </summary>
        public void WriteDirectBytes(byte[] buffer, int offset, int count) {
            Demand(count);
            if(count > _buffer.Length) {
                _stream.Write(buffer, offset, count);
            } else {
                Array.Copy(buffer,offset,_buffer,_index,count);
                _index += count;
            }
        }

        /// <summary>
        /// Every supported kind is widened to 64 bits. Negative signed values are sign-extended,
        /// and Float stores its 32-bit pattern in the low half.
        /// </summary>
        public void WriteFixed64(RawDataType rawType, object value) {
            switch(rawType) {
                case RawDataType.Byte:
                    WriteFixed64((byte)value);
                    break;
                case RawDataType.SByte:
                    WriteFixed64((ulong) (sbyte) value);
                    break;
                case RawDataType.Int:
                    WriteFixed64((ulong)(int) value);
                    break;
                case RawDataType.UInt:
                    WriteFixed64((uint) value);
                    break;
                case RawDataType.Long:
                    WriteFixed64((ulong) (long) value);
                    break;
                case RawDataType.ULong:
                    WriteFixed64((ulong) value);
                    break;
                case RawDataType.Short:
                    WriteFixed64((ulong)(short) value);
                    break;
                case RawDataType.UShort:
                    WriteFixed64((ushort) value);
                    break;
                case RawDataType.Float:
                    WriteFixed64(BitConverter.ToUInt32(BitConverter.GetBytes((float)value),0));
                    break;
                case RawDataType.Double:
                    WriteFixed64(BitConverter.ToUInt64(BitConverter.GetBytes((double)value),0));
                    break;
                case RawDataType.DateTime:
                    WriteFixed64((ulong) ((DateTime) value).Ticks);
                    break;
                default:                    
                    throw new NotSupportedException("Type {0} is not supported by Fixed32 encoding".FormatWith(value.GetType()));
            }
        }

        /// <summary>
        /// Long and ULong keep only their low 32 bits, so the long 0x100000005 is written as 5.
        /// Double and DateTime are not accepted here.
        /// </summary>
        public void WriteFixed32(RawDataType rawType, object value) {
            switch(rawType) {
                case RawDataType.Byte:
                    WriteFixed32((byte)value);
                    break;
                case RawDataType.SByte:
                    WriteFixed32((sbyte) value);
                    break;
                case RawDataType.Int:
                    WriteFixed32((int)value);
                    break;
                case RawDataType.UInt:
                    WriteFixed32((uint) value);
                    break;
                case RawDataType.Long:
                    WriteFixed32((int) (long) value);
                    break;
                case RawDataType.ULong:
                    WriteFixed32((uint) (ulong) value);
                    break;
                case RawDataType.Short:
                    WriteFixed32((short) value);
                    break;
                case RawDataType.UShort:
                    WriteFixed32((ushort) value);
                    break;
                case RawDataType.Float:
                    var u = BitConverter.ToUInt32(BitConverter.GetBytes((float)value), 0);
                    WriteFixed32(u);
                    break;
                default:                    
                    throw new NotSupportedException("Type {0} is not supported by Fixed32 encoding".FormatWith(value.GetType()));
            }
        }

        /// <summary>
        /// SByte, Short and Bool values go through the int overload, so a negative sbyte or short
        /// takes five bytes like a negative int. DateTime is written as its tick count.
        /// </summary>
        public void WriteVariant(RawDataType rawType, object value) {
            switch(rawType) {
                case RawDataType.Byte:
                    WriteVariant((byte)value);
                    break;
                case RawDataType.Bool:
                    WriteVariant((bool)value?1:0);
                    break;
                case RawDataType.SByte:
                    WriteVariant((sbyte) value);
                    break;
                case RawDataType.Int:
                    WriteVariant((int)value);
                    break;
                case RawDataType.UInt:
                    WriteVariant((uint) value);
                    break;
                case RawDataType.Long:
                    WriteVariant((long) value);
                    break;
                case RawDataType.ULong:
                    WriteVariant((ulong) value);
                    break;
                case RawDataType.Short:
                    WriteVariant((short) value);
                    break;
                case RawDataType.UShort:
                    WriteVariant((ushort)value);
                    break;                
                case RawDataType.DateTime:
                    WriteVariant(((DateTime)value).Ticks);
                    break;
                default:                    
                    throw new NotSupportedException("Type {0} is not supported by Variant encoding".FormatWith(value.GetType()));
            }
        }
    }
}
