using System;

namespace Zero.Core.Kernel {
    /// <summary>
    /// Marks a field, private or inherited, that the kernel sets after construction.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class InjectAttribute : Attribute { }

    /// <summary>
    /// Marks the constructor the kernel uses when a type has several.
    /// </summary>
    [AttributeUsage(AttributeTargets.Constructor)]
    public class DefaultAttribute : Attribute { }

    public class NamedAttribute : Attribute {
        public NamedAttribute(string name) {
            Name = name;
        }

        public string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TagAttribute : Attribute {
        public TagAttribute(string tag) {
            Tag = tag;
        }

        public string Tag { get; private set; }
    }
}
