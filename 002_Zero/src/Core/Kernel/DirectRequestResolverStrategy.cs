/*
 * Resolves a request by constructing the binding's implementation type directly. For each type it
 * chooses one public constructor, compiles a delegate that calls it from an object array, and
 * caches that together with parameter and [Inject] field targets. Resolution fills each parameter
 * and field, from Binding.Dependencies first and otherwise through a kernel sub-request, then
 * calls Start on IStartable instances.
 */
using System;
using System.Reflection;
using System.Collections.Concurrent;
using System.Collections.Generic;

using Zero.Core.CodeBuilder;
using Zero.Core.Reflection;

namespace Zero.Core.Kernel {

    internal class DirectRequestResolverStrategy : AbstractRequestResolverStrategy {

        /// <summary>
        /// Per-type data reused by every resolution of that type; an empty instance means no usable
        /// constructor was found.
        /// </summary>
        private class ActivationInfo {
            public ConstructorInfo ConstructorInfo;
            public ConstructorTarget ConstructorTarget;
            public ClassTarget ClassTarget;
            public Func<object[], object> Constructor;
            public IList<ParameterTarget> Parameters = new List<ParameterTarget>();
            public IList<FieldTarget> Fields = new List<FieldTarget>();
        }
        private readonly IKernel _kernel;

        /// <summary>
        /// Accessed only under a lock on itself.
        /// </summary>
        private readonly IDictionary<Type, ActivationInfo> _cached = new Dictionary<Type, ActivationInfo>();

        public DirectRequestResolverStrategy(IBinder binder, IContainer container, IScopeFactory scopeFactory, IKernel kernel, IComponentTracker tracker)
            : base(binder, container, scopeFactory, tracker) {
            _kernel = kernel;
        }

        protected override IEnumerable<Binding> GetBindings(IRequest request) {
            return Binder.GetBindings(request.Contract);
        }

        protected override object ResolveInternal(IRequest request, Binding binding) {
            var impl = GetImplementationType(request, binding);
            if (impl == null)
                return null;

            var activationInfo = GetActivationInfo(impl);
            var constructor = activationInfo.ConstructorInfo;
            if(constructor == null) {
                throw new NotImplementedException();
            }

            var parameters = activationInfo.Parameters;
            var value = new object[parameters.Count];
            // Fresh class and constructor targets per resolution give each sub-request its own
            // parent chain instead of the cached templates.
            var constructorTarget = new ConstructorTarget(activationInfo.ConstructorTarget, new ClassTarget(activationInfo.ClassTarget));
            for (int i = 0; i < parameters.Count; i++) {
                // Filled in declaration order, so value[i] matches the array index the compiled
                // delegate reads.
                value[i] = Resolve(request, binding, parameters[i], constructorTarget);
            }

            var instance = activationInfo.Constructor(value);
            // Fields are set after construction, so the constructor cannot see them.
            foreach (var fieldTarget in activationInfo.Fields) {
                var field = fieldTarget.Field;
                var injectedValue = Resolve(request, binding, fieldTarget, constructorTarget);
                field.SetValue(instance, injectedValue);
            }

            // Start runs only after every injected field is set.
            var startable = instance as IStartable;
            if(startable != null)
                startable.Start();
            return instance;
        }

        private object Resolve(IRequest request, Binding binding, AbstractTarget target, ConstructorTarget parentTarget) {
            // Example: with Dependencies {"x", 5} and a parameter of type object, "x" is used,
            // since it comes first and is assignable.
            if (binding.Dependencies != null) {
                foreach (var dependency in binding.Dependencies) {
                    if (dependency != null && target.Type.IsAssignableFrom(dependency.GetType()))
                        return dependency;
                }
            }

            // The sub-request derives from the parent request and takes the member's type as its
            // contract, so the kernel may pick another binding entirely.
            var subRequest = new Request(request) {
                Target = target is ParameterTarget
                             ? new ParameterTarget((ParameterTarget) target, parentTarget)
                             : new FieldTarget((FieldTarget) target, parentTarget),
                Contract = target.Type,
                Environment = _kernel.Environment
            };
            return _kernel.Resolve(subRequest);
        }

        private ActivationInfo GetActivationInfo(Type type) {
            ActivationInfo info;
            // The lock covers only lookup and store. Two threads may both build info for the same
            // type; the later store replaces the earlier one.
            lock (_cached) {
                if (_cached.TryGetValue(type, out info))
                    return info;
            }

            var constructor = GetConstructor(type);
            if(constructor == null) {
                Console.WriteLine(type);
                // ResolveInternal refuses a type that has no constructor to call.
                return new ActivationInfo();
            }
            info = new ActivationInfo {
                ConstructorInfo = constructor,
                ConstructorTarget = new ConstructorTarget(null, constructor),
                ClassTarget = new ClassTarget(type),
                Constructor = BuildConstructorDelegate(constructor)
            };

            // Only fields on which InjectAttribute is declared directly are injected, because
            // inherit is false.
            var fields = TypeHelper.FetchFields(type, f => f.IsDefined(typeof(InjectAttribute), false));
            foreach (var field in fields) {
                info.Fields.Add(new FieldTarget(field));
            }

            foreach (var param in constructor.GetParameters()) {
                info.Parameters.Add(new ParameterTarget(null, null, param));
            }

            lock(_cached) {
                _cached[type] = info;
            }

            return info;
        }

        private static Func<object[], object> BuildConstructorDelegate(ConstructorInfo constructor) {
            var ctorParams = constructor.GetParameters();
            // The generated method takes a single object[] argument and returns object.
            var arguments = ArgumentsUtil.ConvertToArgumentReference(typeof (object[]));
            var builder = new DynamicMethodBuilder(typeof (DirectRequestResolverStrategy), typeof (object), arguments);
            var cb = builder.CodeBuilder;

            var reflectedType = constructor.ReflectedType;
            var exps = new Expression[ctorParams.Length];
            for (int i = 0; i < ctorParams.Length; i++) {
                var p = ctorParams[i];
                // Element i is loaded and converted to parameter i's type, unboxing value types as
                // needed.
                exps[i] = new ConvertExpression(typeof (object), p.ParameterType, new LoadArrayElementAtExpression(arguments[0], i, typeof (object)));
            }

            // The constructed instance is converted back to object before it is returned.
            cb.AddStatement(new ReturnStatement(new ConvertExpression(reflectedType, typeof (object), new CallConstructorInvocationExpression(constructor, exps))));
            cb.Finish();
            return builder.CreateFunc<object[], object>();
        }


        private static ConstructorInfo GetConstructor(Type impl) {
            ConstructorInfo constructor = null;

            // Only public instance constructors are candidates, so a type with none yields null.
            var constructors = impl.GetConstructors();

            if(constructors.Length == 1) {
                // A single public constructor is always chosen, whatever attributes it carries.
                constructor = constructors[0];
            }
            else {
                foreach (var ctor in constructors) {
                    // The first constructor marked with DefaultAttribute wins over parameter
                    // count.
                    if(ctor.IsDefined(typeof(DefaultAttribute), true)) {
                        constructor = ctor;
                        break;
                    }
                }

                if(constructor == null) {
                    var paramCount = int.MaxValue;
                    // Picks the fewest parameters, and ties keep the earliest. Given (A a, B b),
                    // () and (C c), it picks ().
                    foreach (var ctor in constructors) {
                        var count = ctor.GetParameters().Length;
                        if (count < paramCount) {
                            paramCount = count;
                            constructor = ctor;
                        }
                    }
                }
            }

            return constructor;
        }

        /// <summary>
        /// Subclasses can override this to choose the type per request; returning null makes
        /// ResolveInternal return null.
        /// </summary>
        protected virtual Type GetImplementationType(IRequest request, Binding binding) {
            return binding.Implementation;
        }
    }
}
