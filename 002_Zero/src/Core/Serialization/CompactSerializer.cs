/*
 * Serializes objects of registered model types to a compact tagged binary form and reads them
 * back. Models registered through Add are looked up by type when writing and by id when reading.
 * Writing starts at WriteUnknow, which emits a header byte holding the hint bits and wire type. It
 * then writes a primitive value, a string, or a length-prefixed body built by WriteComplex,
 * WriteArray or WriteList in a temporary stream. Reading mirrors this: ReadComplex consumes a
 * model id, then reads field headers until the enclosing length runs out, decoding each value
 * through ReadUnknow.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using Zero.Core.IO;

namespace Zero.Core.Serialization {
    public class CompactSerializer {
        /// <summary>
        /// Used for the reader and writer buffers and for each temporary stream that holds an
        /// embedded body. It is also the first chunk size when reading byte arrays.
        /// </summary>
        private const int BufferSize = 4096;
        private readonly IZMemoryStreamFactory _streamFactory;
        private readonly IBufferAllocator _bufferAllocator;
        /// <summary>
        /// Keyed by model type for writing. This map and the id map are filled only by Add, so
        /// every type must be added before any Write or Read that reaches it.
        /// </summary>
        private readonly Dictionary<Type, CompactModel> _models = new Dictionary<Type, CompactModel>();
        ///只是方便查找用的
        private readonly Dictionary<int, CompactModel> _idToModels = new Dictionary<int, CompactModel>();
        

        public CompactSerializer(IZMemoryStreamFactory streamFactory, IBufferAllocator bufferAllocator) {
            _streamFactory = streamFactory;
            _bufferAllocator = bufferAllocator;
        }
       

        /// <summary>
        /// Expects the CompactModel returned by SchemaBuilder.Done. Adding a model whose type or id
        /// is already present replaces the earlier entry in that map.
        /// </summary>
        public void Add(object x) {
            var model = (CompactModel) x;
            _models[model.Type] = model;
            _idToModels[model.Id] = model;
        }

        /// <summary>
        /// The first byte is read and not checked; for data written by Write it is the header byte
        /// of the top-level object, followed by the body length. The top-level value must be a
        /// registered model, since only ReadComplex is called.
        /// </summary>
        public object Read(Stream stream) {
            //version
            using(var reader = new CompactReader(stream,_bufferAllocator.Allocate(BufferSize))) {
                var version = reader.ReadFixed8();
                var size = (int) reader.ReadVariant();
                using(var range = reader.Range(size))
                    return ReadComplex(reader, range);
            }
        }

        private object ReadUnknow(CompactReader reader ,Type type, WireType wireType) {
            // With no declared type, values decode as Byte. Variant and Fixed64 values arrive as
            // ulong and Fixed32 values as uint, and FromULong or FromUInt narrows them to the
            // member's kind.
            var rawType = type != null ? type.GetRawType() : RawDataType.Byte;
            switch(wireType) {
                case WireType.Variant:
                    return reader.ReadVariant().FromULong(rawType);
                case WireType.Fixed32:
                    return reader.ReadFixed32().FromUInt(rawType);
                case WireType.Fixed64:
                    return reader.ReadFixed64().FromULong(rawType);
                case WireType.LengthDelimited:
                    var size = (int) reader.ReadVariant();
                    // Strings are read straight after their length, including zero-length ones.
                    // For other kinds a zero length yields null, which is how WriteUnknow's null
                    // marker reads back.
                    if(rawType==RawDataType.String)
                        return reader.ReadString(size);
                    if(size==0)return null;
                    // The range bounds the nested body so ReadComplex stops at its end; arrays and
                    // lists read their own count instead.
                    using(var range=reader.Range(size))
                        switch(rawType) {
                            case RawDataType.Complex:
                                return ReadComplex(reader,range);
                            case RawDataType.Array:
                                return ReadArray(reader, type);
                            case RawDataType.List:
                                return ReadList(reader, type);
                        }
                    // Any other raw kind under a length-delimited header, and any other wire type,
                    // falls through to the exception.
                    break;
            }
            throw new ApplicationException("invalid data");
        }

        private void WriteUnknow(CompactWriter w, object obj, CompactHints hints) {
            // Null is written as a lone fixed header byte with a zero length and no field index
            // bits; ReadUnknow turns that zero length back into null.
            if(obj == null) {
                w.WriteFixed8(2);//无数据
                w.WriteVariant(0);
                return;
            }
            var type = obj.GetType();
            var rawType = type.GetRawType();
            // Relies on the ordering of RawDataType: kinds below String are primitives, String
            // itself is handled next, and everything above it is compound.
            if(rawType < RawDataType.String) {
                // When the hints carry no wire type, the type's default from GetWireType is used;
                // for a long that is Fixed64.
                if(hints.WireType == WireType.None)
                    hints.WireType = type.GetWireType();
                w.WriteFixed8((byte) (hints.Header | (byte) hints.WireType));
                WriteBasic(w,obj,rawType,hints);
                return;
            }
            if(rawType==RawDataType.String) {
                w.WriteFixed8((byte) (hints.Header | (byte) WireType.LengthDelimited));                
                w.WriteString((string)obj);
                return;
            }
            // Compound bodies are written into a separate buffer first so their byte length can be
            // prefixed; reading uses that length to bound the body.
            w.WriteFixed8((byte)(hints.Header | (byte)WireType.LengthDelimited));
            WriteEmbedded(w, cw => {
                switch(rawType) {
                    case RawDataType.Complex:                        
                        WriteComplex(cw,obj, type,hints);
                        break;
                    case RawDataType.Array:                        
                        WriteArray(cw, obj, type,hints);
                        break;
                    case RawDataType.List:                        
                        WriteList(cw, obj, type,hints);
                        break;
                }
           });
        }

        /// <summary>
        /// Lists of string or compound elements store a header byte per item, which is skipped;
        /// primitive lists store bare values with no headers.
        /// </summary>
        private  object ReadList(CompactReader reader, Type type) {            
            var elmType = type.GetGenericArguments()[0];
            var elmRawType = elmType.GetRawType();
            // The count comes first, as WriteList writes it before any element.
            var count = ReadCount(reader);
            if(elmRawType >= RawDataType.String) {
                // The list is created from its own type with 0 passed to its constructor, so the
                // type needs a constructor taking a single int, as List<T> has for capacity.
                var list = (IList) Activator.CreateInstance(type, 0);
                for(var i = 0; i < count; i++) {
                    reader.ReadFixed8();
                    // Each element is decoded as length-delimited, matching how WriteUnknow writes
                    // strings and compound values.
                    list.Add(ReadUnknow(reader, elmType, WireType.LengthDelimited));
                }
                return list;
            }
            // Only the Int, Byte, Bool, Long, ULong and DateTime element kinds are readable here;
            // any other primitive kind throws.
            switch(elmRawType) {
                case RawDataType.Int:
                    var intList = new List<int>();
                    for(int i = 0; i < count; i++)
                        intList.Add((int)reader.ReadVariant());                    
                    return intList;
                case RawDataType.Byte:
                    var byteList = new List<byte>();
                    for(int i = 0; i < count; i++)
                        byteList.Add(reader.ReadFixed8());
                    return byteList;
                case RawDataType.Bool:
                    var boolList = new List<bool>();
                    for(int i = 0; i < count; i++)
                        boolList.Add( reader.ReadFixed8() > 0);
                    return boolList;
                case RawDataType.Long:
                    var longList = new List<long>();
                    for(int i = 0; i < count; i++)
                        longList.Add(( long) reader.ReadFixed64());
                    return longList;
                case RawDataType.ULong:
                    var ulongList = new List<ulong>();
                    for(int i = 0; i < count; i++)
                        ulongList.Add(reader.ReadFixed64());
                    return ulongList;
                case RawDataType.DateTime:
                    var timeList = new List<DateTime>();
                    for(int i = 0; i < count; i++)
                        timeList.Add(new DateTime((long)reader.ReadFixed64()));
                    return timeList;
            }
            throw new NotSupportedException("List of " + elmRawType);
        }

        private static int ReadCount(CompactReader reader) {
            // The varint is narrowed to int, so a value whose low 32 bits have the top bit set
            // turns negative and is rejected; for example, 0x80000000 becomes int.MinValue.
            var count = (int) reader.ReadVariant();
            if(count < 0)
                throw new ApplicationException("invalid data");
            return count;
        }

        private  object ReadArray(CompactReader reader, Type type) {
            var elmType = type.GetElementType();
            var elmRawType = elmType.GetRawType();
            // String and compound elements are collected into a list first, then copied into an
            // array of the exact element type.
            if(elmRawType >= RawDataType.String) {
                var length = ReadCount(reader);
                var items = new List<object>();
                for(var i = 0; i < length; i++) {
                    reader.ReadFixed8();
                    items.Add(ReadUnknow(reader, elmType, WireType.LengthDelimited));
                }
                var array = Array.CreateInstance(elmType, items.Count);
                for(var i = 0; i < items.Count; i++)
                    array.SetValue(items[i], i);
                return array;
            }
            var count = ReadCount(reader);
            switch(elmRawType) {
                case RawDataType.Int:
                    var intList = new List<int>();                    
                    for(var i = 0; i < count; i++)
                        intList.Add((int) reader.ReadVariant());                    
                    return intList.ToArray();
                case RawDataType.Byte:
                    // Bytes are read in bulk into an array that starts at no more than BufferSize
                    // and doubles up to count. For a count of 10000, 4096 bytes are read first.
                    // The array then grows to 8192 and takes 4096 more, and finally grows to 10000
                    // for the last 1808.
                    var byteList = new byte[Math.Min(count, BufferSize)];
                    var read = 0;
                    while(read < count) {
                        if(read == byteList.Length)
                            Array.Resize(ref byteList, (int) Math.Min(count, (long) byteList.Length * 2));
                        var chunk = Math.Min(count - read, byteList.Length - read);
                        reader.ReadDirectBytes(byteList, read, chunk);
                        read += chunk;
                    }
                    return byteList;
                case RawDataType.Bool:
                    var boolList = new List<bool>();
                    for(var i = 0; i < count; i++)
                        boolList.Add( reader.ReadFixed8() > 0);
                    return boolList.ToArray();
                case RawDataType.Long:
                    var longList = new List<long>();
                    for(var i = 0; i < count; i++)
                        longList.Add(( long) reader.ReadFixed64());
                    return longList.ToArray();
                case RawDataType.ULong:
                    var ulongList = new List<ulong>();
                    for(var i = 0; i < count; i++)
                        ulongList.Add(reader.ReadFixed64());
                    return ulongList.ToArray();
                case RawDataType.DateTime:
                    var timeList = new List<DateTime>();
                    for(var i = 0; i < count; i++)
                        timeList.Add(new DateTime((long) reader.ReadFixed64()));
                    return timeList.ToArray();
            }
            throw new NotSupportedException(elmRawType.ToString());
        }

        /// <summary>
        /// The count is written before the elements. String and compound elements each go through
        /// WriteUnknow with the list's hints, so each one carries its own header byte.
        /// </summary>
        private void WriteList(CompactWriter w, object obj, Type type, CompactHints hints) {
            var elmType = type.GetGenericArguments()[0];
            var elmRawType = elmType.GetRawType();
            var list = (IList) obj;
            w.WriteVariant(list.Count);
            if(elmRawType >= RawDataType.String) {
                for(var i = 0; i < list.Count; i++) {
                    WriteUnknow(w, list[i], hints);
                }
                return;
            }
            switch(elmRawType) {
                case RawDataType.Int:
                    // Primitive lists must be List<T> of the element type, since each case casts
                    // to it.
                    var intList = (List<int>) obj;
                    for(int i = 0; i < intList.Count; i++) {
                        w.WriteVariant(intList[i]);
                    }                    
                    return;
                case RawDataType.Byte:
                    var byteList = (List<byte>)obj;
                    for(int i = 0; i < byteList.Count; i++)
                        w.WriteFixed8(byteList[i]);
                    return;
                case RawDataType.Bool:
                    var boolList = (List<bool>)obj;
                    for(int i = 0; i < boolList.Count; i++)
                        w.WriteFixed8((byte)(boolList[i] ? 1 : 0));
                    return;
                case RawDataType.Long:
                    var longList = (List<long>)obj;
                    for(int i = 0; i < longList.Count; i++)
                        w.WriteFixed64((ulong)longList[i]);
                    return;                
                case RawDataType.ULong:
                    var ulongList = (List<ulong>)obj;
                    for(int i = 0; i < ulongList.Count; i++)
                        w.WriteFixed64(ulongList[i]);
                    return;
                case RawDataType.DateTime:
                    var timeList = (List<DateTime>)obj;
                    for(int i = 0; i < timeList.Count; i++)
                        w.WriteFixed64((ulong) timeList[i].Ticks);
                    return;                
            }
        }

        private void WriteArray(CompactWriter w, object obj, Type type, CompactHints hints) {
            var elmType = type.GetElementType();
            var elmRawType = elmType.GetRawType();
            // String and compound elements follow the same layout as lists: a count, then each
            // element with its own header.
            if(elmRawType >= RawDataType.String) {
                var list = (IList) obj;
                w.WriteVariant(list.Count);
                for(var i = 0; i < list.Count; i++) {
                    WriteUnknow(w, list[i], hints);
                }
                return;
            }            
            switch(elmRawType) {
                case RawDataType.Int:
                    var intList = (int[]) obj;
                    w.WriteVariant(intList.Length);
                    for(int i = 0; i < intList.Length; i++) {
                        w.WriteVariant(intList[i]);
                    }
                    return;
                case RawDataType.Byte:
                    // Byte arrays are copied in one block after their length, with no per-element
                    // encoding.
                    var byteList = (byte[]) obj;
                    w.WriteVariant(byteList.Length);
                    w.WriteDirectBytes(byteList,0,byteList.Length);
                    return;
                case RawDataType.Bool:
                    var boolList = (bool[]) obj;
                    w.WriteVariant(boolList.Length);
                    for(int i = 0; i < boolList.Length; i++)
                        w.WriteFixed8((byte)(boolList[i] ? 1 : 0));
                    return;
                case RawDataType.Long:
                    var longList = (long[]) obj;
                    w.WriteVariant(longList.Length);
                    for(int i = 0; i < longList.Length; i++)
                        w.WriteFixed64((ulong)longList[i]);
                    return;
                case RawDataType.ULong:
                    var ulongList = (ulong[]) obj;
                    w.WriteVariant(ulongList.Length);
                    for(int i = 0; i < ulongList.Length; i++)
                        w.WriteFixed64(ulongList[i]);
                    return;
                case RawDataType.DateTime:
                    var timeList = (DateTime[]) obj;
                    w.WriteVariant(timeList.Length);
                    for(int i = 0; i < timeList.Length; i++)
                        w.WriteFixed64((ulong) timeList[i].Ticks);
                    return;
            }
        }

        /// <summary>
        /// Fields are matched by index into Members, which Done laid out by tag. Unknown or gap
        /// indexes are skipped with their payload.
        /// </summary>
        private object ReadComplex(CompactReader reader,CompactReaderRange range) {
            // Every complex body starts with the model id, as WriteComplex writes it.
            var id=(int) reader.ReadVariant();
            CompactModel model;
            if(!_idToModels.TryGetValue(id,out model))
                throw new ApplicationException("Type {0} is not registered!".FormatWith(id));
            // The model type needs a public parameterless constructor; fields absent from the data
            // keep the values that constructor sets.
            var ret = Activator.CreateInstance(model.Type);
            while(!range.End) {
                // The upper five bits of the header index Members and the low three bits give the
                // wire type; a header of 0x1A reads as index 3 with wire type 2.
                var header = reader.ReadFixed8();
                var index = header >> 3;
                var wireType = (WireType) (header & 7);
                CompactMember member = null;
                if(index < model.Members.Count) {
                    member = model.Members[index];
                }
                if(member != null) {
                    var val = ReadUnknow(reader, member.Type, wireType);                    
                    member.SetValue(ret, val);
                }
                else
                    Skip(reader, wireType);
            }
            return ret;
        }

        /// <summary>
        /// Advances past one value of the given wire type without decoding it. Length-delimited
        /// data is handled by opening a range of its length and disposing it at once.
        /// </summary>
        private static void Skip(CompactReader reader, WireType wireType) {
            switch(wireType) {
                case WireType.Variant:
                    reader.ReadVariant();
                    return;
                case WireType.Fixed32:
                    reader.ReadFixed32();
                    return;
                case WireType.Fixed64:
                    reader.ReadFixed64();
                    return;
                case WireType.LengthDelimited:
                    using(reader.Range((int) reader.ReadVariant())) { }
                    return;
            }
            throw new ApplicationException("invalid data");
        }

        private void WriteComplex(CompactWriter w, object obj, Type type, CompactHints hints) {            
            CompactModel model;
            if(!_models.TryGetValue(type, out model))
                throw new ApplicationException("Type {0} is not registered!".FormatWith(type));
            // The id written here is what ReadComplex uses to find the model again.
            w.WriteVariant(model.Id);
            //祇管讀取存在的members
            //目前沒有處理optional的情況。
            for(int i = 0; i < model.Members.Count; i++) {
                var member = model.Members[i];
                if(member == null) continue;
                var val = member.GetValue(obj);
                // Null member values are left out entirely rather than written with the null
                // marker, so on reading the field keeps its constructed default.
                if(val == null) continue;
                WriteUnknow(w, val, member.Hints);
            }
        }

        private void WriteBasic(CompactWriter w, object obj, RawDataType rawType, CompactHints hints) {

            // The wire type, already settled in WriteUnknow, picks the encoding; the writer then
            // converts the boxed value according to its raw kind.
            switch(hints.WireType) {
                case WireType.Variant:
                    w.WriteVariant(rawType, obj);
                    break;
                case WireType.Fixed32:
                    w.WriteFixed32(rawType, obj);
                    break;
                case WireType.Fixed64:
                    w.WriteFixed64(rawType, obj);
                    break;
            }
        }

        /// <summary>
        /// The nested writer is disposed inside WithWriter before seg.Position is read, which
        /// flushes its buffered bytes into seg. Reading the size any earlier would miss them.
        /// </summary>
        private void WriteEmbedded(CompactWriter w ,Action<CompactWriter> act) {
            using(var seg = _streamFactory.Create(BufferSize)) {                
                WithWriter(seg,act);
                var size = (int) seg.Position;
                w.WriteVariant( size);
                w.WriteDirectBytes(seg.Buffer, 0, size);
            }
        }

        /// <summary>
        /// Each call uses a fresh writer and fresh default hints, so no state carries over between
        /// writes.
        /// </summary>
        public void Write(Stream stream, object obj) {
            WithWriter(stream, w => WriteUnknow(w, obj,new CompactHints()));
        }

        /// <summary>
        /// The buffer comes from the allocator, so disposing the writer flushes its pending bytes
        /// to the stream and then releases the buffer.
        /// </summary>
        private void WithWriter(Stream stream,Action<CompactWriter> act) {
            using(var writer = new CompactWriter(stream, _bufferAllocator.Allocate(BufferSize)))
                act(writer);
        }
    }
}
