/*
 * Describes an injection point: its type, parent, owning class, name, tags and metadata.
 */
namespace Zero.Core.Kernel {
    using System;

    public interface ITarget : IMetaData, ITaggable, INamed, ICloneable {
        ITarget Parent { get; }
        ITarget Class { get; }
        Type Type { get; }
    }
}
