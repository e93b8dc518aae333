#pragma warning disable

namespace Zero.Core {
    /// <summary>
    /// Buffers from Allocate go back through Free; after Resize, only the returned buffer should be
    /// used.
    /// </summary>
    public interface IBufferAllocator {
        /// <summary>
        /// 分配
        /// </summary>
        /// <param name="size">大小</param>
        ZBuffer Allocate(int size);

        /// <summary>
        /// 重置大小
        /// </summary>
        ZBuffer Resize(ZBuffer buffer, int size);

        /// <summary>
        /// 重置大小
        /// </summary>
        ZBuffer Resize(ZBuffer buffer, int size, int oldSize);

        /// <summary>
        /// 释放资源
        /// </summary>
        void Free(ZBuffer buffer);
    }
}

namespace Zero.Core.IO {
    /// <summary>
    /// The overload with a size sets the initial capacity of the stream.
    /// </summary>
    public interface IZMemoryStreamFactory {
        ZMemoryStream Create();
        ZMemoryStream Create(int size);
    }
}
#pragma warning restore
