using System.IO;
using Zero.Core.Kernel;

namespace Zero.Core.IO {
    /// <summary>
    /// Binds the buffers and memory streams the serializer writes through.
    /// </summary>
    public class IOModule : AbstractModule {
        protected override void Configure() {
            Bind<IBufferAllocator, BufferAllocator>().InSingletonScope();
            Bind<IZMemoryStreamFactory, ZMemoryStreamFactory>().InSingletonScope();
        }
    }

    /// <summary>A memory stream whose Buffer is its underlying array.</summary>
    public class ZMemoryStream : MemoryStream {
        public ZMemoryStream(int size) : base(size) { }

        public byte[] Buffer {
            get { return GetBuffer(); }
        }
    }

    public class ZMemoryStreamFactory : IZMemoryStreamFactory {
        public ZMemoryStream Create() {
            return new ZMemoryStream(0);
        }

        public ZMemoryStream Create(int size) {
            return new ZMemoryStream(size);
        }
    }
}

namespace Zero.Core {
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// A byte array lent by an allocator; disposing it gives it back.
    /// </summary>
    public class ZBuffer : IDisposable {
        private readonly IBufferAllocator _allocator;

        public ZBuffer(byte[] raws, IBufferAllocator allocator) {
            Raws = raws;
            _allocator = allocator;
        }

        public byte[] Raws { get; private set; }

        public void Dispose() {
            if (_allocator != null)
                _allocator.Free(this);
        }
    }

    /// <summary>
    /// Keeps freed arrays by size and lends them again.
    /// </summary>
    public class BufferAllocator : IBufferAllocator {
        private readonly Dictionary<int, Stack<byte[]>> _free = new Dictionary<int, Stack<byte[]>>();

        public ZBuffer Allocate(int size) {
            lock (_free) {
                Stack<byte[]> stack;
                if (_free.TryGetValue(size, out stack) && stack.Count > 0)
                    return new ZBuffer(stack.Pop(), this);
            }
            return new ZBuffer(new byte[size], this);
        }

        public ZBuffer Resize(ZBuffer buffer, int size) {
            return Resize(buffer, size, buffer.Raws.Length);
        }

        /// <summary>A new buffer holding the first oldSize bytes of the old one, which is freed.</summary>
        public ZBuffer Resize(ZBuffer buffer, int size, int oldSize) {
            var resized = Allocate(size);
            Array.Copy(buffer.Raws, resized.Raws, Math.Min(Math.Min(oldSize, size), buffer.Raws.Length));
            Free(buffer);
            return resized;
        }

        public void Free(ZBuffer buffer) {
            lock (_free) {
                Stack<byte[]> stack;
                if (!_free.TryGetValue(buffer.Raws.Length, out stack))
                    _free[buffer.Raws.Length] = stack = new Stack<byte[]>();
                if (!stack.Contains(buffer.Raws))
                    stack.Push(buffer.Raws);
            }
        }
    }

    public static class StringExtensions {
        public static string FormatWith(this string format, params object[] args) {
            return string.Format(format, args);
        }
    }
}
