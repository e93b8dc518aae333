/*
 * Decodes a byte stream through a refillable buffer: either its own 1024 bytes, or the raw array
 * of a ZBuffer that the reader then owns. ReadFixed8 is the only method that touches the stream.
 * The little-endian integers, base-128 varints, raw bytes and UTF-8 strings are all built from it,
 * so Position stays an exact count of the bytes consumed. CompactReaderRange compares that count
 * with an absolute end, both to tell when a nested section is finished and to skip whatever is
 * left of it.
 */
using System;
using System.IO;
using System.Text;

namespace Zero.Core.Serialization {
    /// <summary>
    /// Reads what CompactWriter writes, through a buffer filled from the stream; Position counts
    /// the bytes consumed.
    /// </summary>
    class CompactReader : IDisposable {
        private readonly Stream _stream;
        private readonly byte[] _buffer;
        private ZBuffer _zBuffer;
        /// <summary>
        /// _index is the next unread byte in _buffer and _count is the number of valid bytes; when
        /// the two are equal the buffer is empty.
        /// </summary>
        private int _index;
        private int _count;

        public CompactReader(Stream stream, ZBuffer buffer = null) {
            _stream = stream;
            // A ZBuffer's array is used at whatever length it has, and each refill asks the stream
            // for up to that many bytes.
            _buffer = buffer == null ? new byte[1024] : buffer.Raws;
            _zBuffer = buffer;
        }

        public long Position { get; private set; }

        public byte ReadFixed8() {
            if (_index == _count) {
                // Stream.Read may return fewer bytes than asked for, so the buffer is refilled
                // only once every valid byte has been consumed.
                _count = _stream.Read(_buffer, 0, _buffer.Length);
                _index = 0;
                if (_count <= 0) {
                    // Leaving an empty buffer means a later call asks the stream again instead of
                    // handing back stale bytes.
                    _count = 0;
                    throw new EndOfStreamException();
                }
            }
            Position++;
            return _buffer[_index++];
        }

        public ulong ReadVariant() {
            ulong value = 0;
            // Each byte carries seven bits, lowest group first, and its high bit says more bytes
            // follow: 0xAC 0x02 gives 0x2C | (2 << 7) = 300. Up to ten bytes are read, and if the
            // tenth still has its high bit set the exception below is thrown.
            for (var shift = 0; shift < 70; shift += 7) {
                var b = ReadFixed8();
                value |= (ulong) (b & 0x7F) << shift;
                if ((b & 0x80) == 0)
                    return value;
            }
            throw new ApplicationException("invalid data");
        }

        public uint ReadFixed32() {
            uint value = 0;
            for (var i = 0; i < 4; i++)
                value |= (uint) ReadFixed8() << (8 * i);
            return value;
        }

        public ulong ReadFixed64() {
            ulong value = 0;
            for (var i = 0; i < 8; i++)
                value |= (ulong) ReadFixed8() << (8 * i);
            return value;
        }

        /// <summary>
        /// size counts bytes, not characters, and 0 gives an empty string.
        /// </summary>
        public string ReadString(int size) {
            var bytes = new byte[size];
            ReadDirectBytes(bytes, 0, size);
            return Encoding.UTF8.GetString(bytes);
        }

        public void ReadDirectBytes(byte[] buffer, int offset, int count) {
            // Copies one byte at a time through ReadFixed8 so Position and refills stay right. If
            // the stream ends partway, the bytes already copied stay in buffer and
            // EndOfStreamException is thrown.
            for (var i = 0; i < count; i++)
                buffer[offset + i] = ReadFixed8();
        }

        /// <summary>The next size bytes; disposing the range skips what was left of them.</summary>
        public CompactReaderRange Range(int size) {
            // The end is an absolute Position, and nothing stops reads going past it; callers
            // check End.
            return new CompactReaderRange(this, Position + size);
        }

        public void Dispose() {
            if (_zBuffer != null) {
                // Only a ZBuffer that was passed in gets disposed, and clearing the field makes a
                // second Dispose do nothing.
                _zBuffer.Dispose();
                _zBuffer = null;
            }
        }
    }

    class CompactReaderRange : IDisposable {
        private readonly CompactReader _reader;
        private readonly long _end;

        public CompactReaderRange(CompactReader reader, long end) {
            _reader = reader;
            _end = end;
        }

        public bool End {
            get { return _reader.Position >= _end; }
        }

        public void Dispose() {
            // Reads and drops bytes up to the end, so a section whose members were not all read
            // still leaves the reader at its boundary. If the stream ends first, this throws
            // EndOfStreamException.
            while (_reader.Position < _end)
                _reader.ReadFixed8();
        }
    }

    /// <summary>A registered type: its id on the wire and its members, indexed by tag.</summary>
    public class CompactModel {
        public CompactModel() {
            Members = new System.Collections.Generic.List<CompactMember>();
        }

        public Type Type { get; set; }

        public int Id { get; set; }

        public System.Collections.Generic.List<CompactMember> Members { get; private set; }
    }

    /// <summary>One property or field with its tag and the header and wire type written for it.</summary>
    public class CompactMember {
        private readonly System.Reflection.MemberInfo _member;

        internal CompactMember(System.Reflection.MemberInfo member, int tag, WireType wireType) {
            _member = member;
            Tag = tag;
            // The cast keeps the low 8 bits of tag << 3: tag 5 gives 0x28, and tags above 31 lose
            // their high bits.
            Hints = new CompactHints { Header = (byte) (tag << 3), WireType = wireType };
        }

        public int Tag { get; private set; }

        internal CompactHints Hints { get; private set; }

        /// <summary>
        /// Here and in GetValue and SetValue, _member must be a PropertyInfo or a FieldInfo; any
        /// other MemberInfo fails the cast with InvalidCastException.
        /// </summary>
        public Type Type {
            get {
                var property = _member as System.Reflection.PropertyInfo;
                return property != null ? property.PropertyType : ((System.Reflection.FieldInfo) _member).FieldType;
            }
        }

        public object GetValue(object target) {
            var property = _member as System.Reflection.PropertyInfo;
            return property != null ? property.GetValue(target) : ((System.Reflection.FieldInfo) _member).GetValue(target);
        }

        public void SetValue(object target, object value) {
            var property = _member as System.Reflection.PropertyInfo;
            if (property != null)
                property.SetValue(target, value);
            else
                ((System.Reflection.FieldInfo) _member).SetValue(target, value);
        }
    }

    /// <summary>The header byte (tag shifted left 3) and wire type of a value; None lets the type choose.</summary>
    class CompactHints {
        public CompactHints() {
            WireType = WireType.None;
        }

        public byte Header { get; set; }

        public WireType WireType { get; set; }
    }
}
