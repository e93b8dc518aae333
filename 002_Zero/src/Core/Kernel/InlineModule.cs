/*
 * A module whose Configure runs each supplied action in order against Root, so bindings can be
 * declared with lambdas instead of a subclass.
 */
using System;

namespace Zero.Core.Kernel
{
    public class InlineModule : AbstractModule
    {
        private readonly Action<IBindingRoot>[] _actions;
        public InlineModule(params Action<IBindingRoot>[] actions)
        {
            _actions = actions;
        }

        protected override void Configure()
        {
            foreach (var action in _actions) {
                action(Root);
            }
        }
    }
}
