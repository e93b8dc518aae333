/*
 * Three option enums for object mapping, deserialization and serialization; the two [Flags] ones
 * combine bitwise.
 */
using System;

namespace Zero
{
    public enum ObjMapOption
    {
        None,
        Public
    }
    [Flags]
    public enum ZeroDeserializeOption
    {
        Default,
        WithPrivate
    }

    [Flags]
    public enum ZeroSerializeOption
    {
        Default=0,
        NullValueInclude=1,
        NullValueIgnore=2,
        FormattingIndented=4,
        Debug = 8
    }
}
