/*
 * A target that stands for one constructor and serves as the parent of that constructor's
 * parameter and field targets. The copy constructor reuses a prebuilt target's ConstructorInfo and
 * copied state but attaches a new parent, which becomes both Parent and Class.
 */
using System;
using System.Reflection;

namespace Zero.Core.Kernel {
    public class ConstructorTarget : AbstractTarget {
        private readonly ConstructorInfo _constructor;

        public ConstructorTarget(ConstructorTarget prebuild, ITarget parent) {
            _constructor = prebuild._constructor;
            Parent = parent;
            Class = parent;
            Copy(prebuild);
        }

        public ConstructorTarget(ITarget parent, ConstructorInfo constructor) : base(constructor, parent, parent) {
            _constructor = constructor;
        }

        protected override string InternalToString() {
            return _constructor.ToString();
        }

        public override Type Type {
            get { throw new NotImplementedException(); }
        }

        public override object Clone() {
            // The clone also clones the parent, so the copy shares no parent target with the
            // original.
            return new ConstructorTarget(this, Parent != null ? (ITarget) Parent.Clone() : null);
        }
    }
}
