/*
 * A fluent builder that creates a transient Binding for contract T and edits it through each call.
 * Conditions go into an ExpressionTree whose Eval is registered as the binding's only request
 * filter. Because of that, conditions added after construction still apply at match time. Each
 * condition raises Priority by one, so more specific bindings sort first. ToConstant also hands
 * its value to the component tracker.
 */
using System;

namespace Zero.Core.Kernel {
    internal class BindingBuilder<T> : IBindingBuilder<T> {
        /// <summary>
        /// Used only by ToConstant.
        /// </summary>
        private IComponentTracker _tracker;
        /// <summary>
        /// Collects the conditions together with the Begin/End/And/Or grouping calls; evaluated on
        /// every Matches call.
        /// </summary>
        private readonly ExpressionTree<IRequest> _filter = new ExpressionTree<IRequest>();

        public BindingBuilder(IComponentTracker tracker) {
            _tracker = tracker;
            Binding = new Binding {
                Contract = typeof(T),
                ScopeKind = BindingScope.Transistent
            };
            // Registered once. The delegate reads the filter tree when a request is matched, so
            // later When, And or Or calls change its result.
            Binding.When(Matches);
        }



        public Binding Binding { get; set; }

        private bool Matches(IRequest request) {
            return _filter.Eval(request);
        }

        public IBindingAll<T> When(Func<IRequest, bool> r) {
            _filter.When(r);
            // Priority counts conditions. For example, WhenClassNamed followed by WhenTargetTagged
            // gives Priority 2, which Binding.CompareTo places ahead of a binding with no
            // conditions at 0. Begin, End, And and Or leave Priority unchanged.
            Binding.Priority++;
            return this;
        }

        public IBindingAll<T> Begin() {
            _filter.Begin();
            return this;
        }

        public IBindingAll<T> End() {
            _filter.End();
            return this;
        }

        public IBindingAll<T> And() {
            _filter.And();
            return this;
        }

        public IBindingAll<T> Or() {
            _filter.Or();
            return this;
        }


        public IBindingAllButIn<T> InSingletonScope() {
            return InScope(BindingScope.Singleton);
        }

        public IBindingAllButIn<T> InTransistentScope() {
            return InScope(BindingScope.Transistent);
        }

        /// <summary>
        /// Sets only ScopeKind. The Type and IScope overloads fill CustomScope and ScopeInstance
        /// instead and leave ScopeKind at its transient default.
        /// </summary>
        public IBindingAllButIn<T> InScope(BindingScope scope) {
            Binding.ScopeKind = scope;
            return this;
        }

        public IBindingAllButIn<T> InScope(Type customScope) {
            Binding.CustomScope = customScope;
            return this;
        }

        public IBindingAllButIn<T> InScope(IScope scope) {
            Binding.ScopeInstance = scope;
            return this;
        }

        public IBindingAll<T> OnActivation(Action<T> action) {
            // Wraps the typed action in an object action that casts; an instance that is not a T
            // throws InvalidCastException when the action runs.
            Binding.Activations.Add(obj => action((T)obj));
            return this;
        }

        public IBindingAll<T> OnDeactivation(Action<T> action) {
            Binding.Deactivations.Add(obj => action((T)obj));
            return this;
        }

        public IBindingAllButNamed<T> Named(string name) {
            Binding.Name = name;
            return this;
        }

        public IBindingAll<T> With(string property, object value) {
            // Overwrites any value already stored under the same property.
            Binding.All[property] = value;
            return this;
        }

        public IBindingAll<T> WithTag(params string[] tags) {
            foreach(var tag in tags) {
                Binding.Tag(tag);
            }

            return this;
        }

        /// <summary>
        /// This and the other Target-based conditions do not match a request with no target.
        /// </summary>
        public IBindingAll<T> WhenClassNamed(string name) {
            // Compares against the simple class name, without namespace.
            When(request => request.Target != null && request.Target.Class.Name == name);
            return this;
        }

        public IBindingAll<T> WhenTargetNamed(string name) {
            When(request => request.Target != null && request.Target.Name == name);
            return this;
        }

        public IBindingAll<T> WhenClassTagged(string tag) {
            When(request => request.Target != null && request.Target.Class.IsTagged(tag));
            return this;
        }

        public IBindingAll<T> WhenTargetTagged(string tag) {
            When(request => request.Target != null && request.Target.IsTagged(tag));
            return this;
        }

        public IBindingAll<T> WhenInjectedInto<TComponent>() {
            return WhenInjectedInto(typeof(TComponent));
        }

        public IBindingAll<T> WhenInjectedInto(Type componentType) {
            When(request => request.Target != null && request.Target.Class.Type == componentType);
            return this;
        }

        public IBindingAll<T> WhenClassHas<TAttribute>() where TAttribute : Attribute {
            return WhenClassHas(typeof(TAttribute));
        }

        public IBindingAll<T> WhenClassHas(Type atrributeType) {
            throw new NotImplementedException();
        }

        public IBindingAll<T> WhenTargetHas<TAttribute>() where TAttribute : Attribute {
            throw new NotImplementedException();
        }

        public IBindingAll<T> WhenTargetHas(Type attributeType) {
            throw new NotImplementedException();
        }

        public IBindingAll<T> WhenEnvironmentTagged(string tag) {
            // Tests the request's environment rather than its target.
            When(request => request.Environment.IsTagged(tag));
            return this;
        }

        public IBindingAll<T> WhenEnvironmentHasProperty(string property, object value) {
            throw new NotImplementedException();
        }

        public IBindingAll<T> WhenClassHasProperty(string property, object value) {
            When(request => {
                object tagValue;
                // The expected value's Equals decides the match, so an int 5 does not equal a
                // stored long 5.
                return request.Target != null && request.Target.Class.All.TryGetValue(property, out tagValue) && value.Equals(tagValue);
            });
            return this;
        }

        public IBindingAll<T> WhenTargetHasProperty(string property, object value) {
            throw new NotImplementedException();
        }

        public IBindingAll<T> To<TImplementation>() where TImplementation : T {
            // The generic constraint ensures at compile time that the implementation is assignable
            // to T; the Type overload has no such check.
            To(typeof(TImplementation));
            return this;
        }

        public IBindingAll<T> To(Type implementation) {
            Binding.Implementation = implementation;
            Binding.Target = BindingTarget.Type;
            return this;
        }

        public IBindingAll<T> ToSelf() {
            // Same result that Binder.AddBinding produces for a binding left without a target.
            Binding.Implementation = Binding.Contract;
            Binding.Target = BindingTarget.Self;
            return this;
        }

        public IBindingAll<T> ToProvider<TProvider>() where TProvider : IProvider<T> {
            // Only the provider type is recorded here; nothing is instantiated.
            Binding.ProviderType = typeof(TProvider);
            Binding.Target = BindingTarget.Provider;
            return this;
        }

        public IBindingAll<T> ToProvider(IProvider<T> provider) {
            // The callback returns the same provider object every time it is called.
            return ToProvider(() => provider);
        }

        public IBindingAll<T> ToProvider(Func<IProvider<T>> providerCallback) {
            // The outer delegate adapts the typed provider to IProvider<object>, and the user
            // callback runs only when that delegate is called.
            Binding.ProviderCallback = () => new GenericWrapperOfProvider<T>(providerCallback);
            Binding.Target = BindingTarget.Provider;
            return this;
        }

        public IBindingAll<T> ToProvider(Func<T> instanceCallback) {
            // Adapts a plain factory function to a provider, then reuses the provider-instance
            // overload.
            return ToProvider(new ProviderFuncWrapper<T>(instanceCallback));
        }

        public IBindingAll<T> ToConstant(T value) {
            // The same value is served for every request of this binding.
            Binding.Instance = value;
            Binding.Target = BindingTarget.Constant;
            _tracker.Track(value);
            return this;
        }
    }
}
