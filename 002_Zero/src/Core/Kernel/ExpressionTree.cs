using System;
using System.Collections.Generic;

namespace Zero.Core.Kernel {
    /// <summary>
    /// A boolean expression built step by step: When adds a condition, And/Or join the next one
    /// (And when neither is given), Begin/End group like parentheses. And binds tighter than Or.
    /// An empty tree is true.
    /// </summary>
    public class ExpressionTree<T> {
        private class Group {
            // Each inner list is an AND of its terms; the group is the OR of those lists.
            public readonly List<List<Func<T, bool>>> Any = new List<List<Func<T, bool>>> { new List<Func<T, bool>>() };
        }

        private readonly Stack<Group> _open = new Stack<Group>();
        private Group _root = new Group();

        public ExpressionTree() {
            _open.Push(_root);
        }

        public void When(Func<T, bool> condition) {
            Current.Any[Current.Any.Count - 1].Add(condition);
        }

        public void And() { }

        public void Or() {
            Current.Any.Add(new List<Func<T, bool>>());
        }

        public void Begin() {
            var group = new Group();
            When(t => Eval(group, t));
            _open.Push(group);
        }

        public void End() {
            if (_open.Count == 1)
                throw new ConfigurationException("End without Begin");
            _open.Pop();
        }

        public bool Eval(T t) {
            return Eval(_root, t);
        }

        private Group Current {
            get { return _open.Peek(); }
        }

        private static bool Eval(Group group, T t) {
            foreach (var all in group.Any) {
                var ok = true;
                foreach (var condition in all) {
                    if (!condition(t)) {
                        ok = false;
                        break;
                    }
                }
                if (ok)
                    return true;
            }
            return false;
        }
    }
}
