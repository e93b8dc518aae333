/*
 * Describes the kernel's injection points: the class being built, one of its constructor
 * parameters, or an injectable field. Each reports the type to resolve and a readable description.
 * Each has a constructor from reflection data and a copy constructor used by Clone. The copy keeps
 * the parameter or field and reattaches it under a parent, taking Class from that parent.
 */
using System;
using System.Reflection;

namespace Zero.Core.Kernel {
    /// <summary>
    /// The class being built; it is its own Class, so conditions on Class work from it too.
    /// </summary>
    public class ClassTarget : AbstractTarget {
        private readonly Type _type;

        public ClassTarget(Type type) : base(type, null, null) {
            _type = type;
            // Pointing Class at itself makes this a root target whose Class is always set.
            Class = this;
        }

        public ClassTarget(ClassTarget prebuild) {
            _type = prebuild._type;
            Class = this;
            // Copy takes over the prebuilt target's data once the type is set.
            Copy(prebuild);
        }

        protected override string InternalToString() {
            // For example "MyApp.Service" for that class.
            return _type.ToString();
        }

        public override Type Type {
            get { return _type; }
        }

        public override object Clone() {
            return new ClassTarget(this);
        }
    }

    /// <summary>
    /// A constructor parameter; Type is the parameter's type.
    /// </summary>
    public class ParameterTarget : AbstractTarget {
        private readonly ParameterInfo _parameter;

        public ParameterTarget(ITarget parent, ITarget @class, ParameterInfo parameter) : base(parameter, parent, @class) {
            _parameter = parameter;
        }

        public ParameterTarget(ParameterTarget prebuild, ITarget parent) {
            _parameter = prebuild._parameter;
            Parent = parent;
            // Class comes from the parent, or is null when there is none.
            Class = parent != null ? parent.Class : null;
            Copy(prebuild);
        }

        protected override string InternalToString() {
            // For Service(IRepo repo) this reads "parameter repo of Void .ctor(IRepo)".
            return "parameter " + _parameter.Name + " of " + _parameter.Member;
        }

        public override Type Type {
            get { return _parameter.ParameterType; }
        }

        public override object Clone() {
            // The clone keeps the same parent.
            return new ParameterTarget(this, Parent);
        }
    }

    /// <summary>
    /// A field marked with InjectAttribute; Type is the field's type.
    /// </summary>
    public class FieldTarget : AbstractTarget {
        /// <summary>
        /// Built without parent or class; the copy constructor attaches them.
        /// </summary>
        public FieldTarget(FieldInfo field) : base(field, null, null) {
            Field = field;
        }

        public FieldTarget(FieldTarget prebuild, ITarget parent) {
            Field = prebuild.Field;
            Parent = parent;
            Class = parent != null ? parent.Class : null;
            Copy(prebuild);
        }

        public FieldInfo Field { get; private set; }

        protected override string InternalToString() {
            // For example "field _log of MyApp.Service".
            return "field " + Field.Name + " of " + Field.DeclaringType;
        }

        public override Type Type {
            get { return Field.FieldType; }
        }

        public override object Clone() {
            return new FieldTarget(this, Parent);
        }
    }
}
