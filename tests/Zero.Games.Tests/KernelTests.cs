/*
 * Exercises the kernel on small made-up graphs of engines, parts and vehicles. Each test builds a
 * fresh DefaultKernel from inline binding actions and checks what Get, GetAll and New return.
 * Garage mixes a named parameter with a plain string, and Vehicle takes its engine by field
 * injection. Truck records whether that field was set by the time Start ran, Egg and Chicken need
 * each other, and Cabin asks for the same Light twice. The assembly attribute turns off parallel
 * runs for the whole test assembly, since the tests reach shared statics such as
 * Container.Instance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xunit;
using Zero.Core;
using Zero.Core.Kernel;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zero.Games.Tests
{
    public interface IEngine { }
    public class Engine : IEngine { }
    public class TurboEngine : IEngine { }

    public interface IPart { string Name { get; } }
    public class Wheel : IPart { public string Name => "wheel"; }
    public class Seat : IPart { public string Name => "seat"; }

    public class Car
    {
        public Car(IEngine engine, IList<IPart> parts) { Engine = engine; Parts = parts; }
        public IEngine Engine { get; }
        public IList<IPart> Parts { get; }
    }

    public class RaceCar
    {
        public RaceCar(IEngine engine) { Engine = engine; }
        public IEngine Engine { get; }
    }

    public class Garage
    {
        public Garage([Named("spare")] IEngine spare, string owner) { Spare = spare; Owner = owner; }
        public IEngine Spare { get; }
        public string Owner { get; }
    }

    public class Vehicle
    {
        /// <summary>
        /// Filled by the kernel through [Inject]; the null initializer only gives the readonly
        /// field a starting value.
        /// </summary>
        [Inject] private readonly IEngine _engine = null;
        public IEngine Engine => _engine;
    }

    public class Truck : Vehicle, IStartable
    {
        public bool Started;
        /// <summary>
        /// Started is true only if the injected engine was already present when Start was called.
        /// </summary>
        public void Start() => Started = Engine != null;
    }

    public class Light : IDisposable
    {
        public bool Disposed;
        public void Dispose() => Disposed = true;
    }

    /// <summary>
    /// Each constructor needs the other, so resolving either one can never finish; the kernel must
    /// report the loop instead.
    /// </summary>
    public class Egg { public Egg(Chicken c) { } }
    public class Chicken { public Chicken(Egg e) { } }

    /// <summary>
    /// Two Light parameters on one constructor, so a request scope can be seen handing both the
    /// same instance.
    /// </summary>
    public class Cabin { public Cabin(Light a, Light b) { A = a; B = b; } public Light A, B; }

    /// <summary>The kernel job: modules, bindings, scopes, conditions, resolution and injection.</summary>
    public class KernelTests
    {
        /// <summary>
        /// Every action adds bindings to one InlineModule, and Configure applies that module to a
        /// new kernel.
        /// </summary>
        private static IKernel Kernel(params Action<IBindingRoot>[] bindings) => new DefaultKernel().Configure(new InlineModule(bindings));

        [Fact]
        public void Kernel_BuildsThroughModules_WithConstructorListAndFieldInjection()
        {
            // A singleton engine, two IPart bindings (one by type, one by provider) and Truck
            // bound to itself. Car has no binding, yet New builds it.
            var kernel = Kernel(b => b.Bind<IEngine, Engine>().InSingletonScope(),
                                b => b.Bind<IPart, Wheel>(),
                                b => b.Bind<IPart>().ToProvider(() => new Seat()),
                                b => b.Bind<Truck>().ToSelf());

            var car = kernel.New<Car>();
            Assert.Same(kernel.Get<IEngine>(), car.Engine);
            // The IList parameter receives every IPart binding in declaration order, wheel then
            // seat.
            Assert.Equal(new[] { "wheel", "seat" }, new[] { car.Parts[0].Name, car.Parts[1].Name });
            Assert.Equal(2, kernel.GetAll<IPart>().Count);

            // Get on Truck injects the field before Start is called, which the Started flag then
            // shows.
            var truck = kernel.Get<Truck>();
            Assert.True(truck.Started);
            Assert.Same(kernel, kernel.Get<IKernel>());
            // Container.Instance resolves the same kernel, so configuring a kernel also makes it
            // reachable through that static.
            Assert.Same(kernel, Container.Instance.Get<IKernel>());
        }

        [Fact]
        public void Scopes_SingletonTransientRequestAndConstant()
        {
            var light = new Light();
            var kernel = Kernel(b => b.Bind<IEngine, Engine>(),
                                b => b.Bind<Light>().ToSelf().InScope(BindingScope.Request),
                                b => b.Bind<Cabin>().ToSelf(),
                                b => b.Bind<string>().ToConstant("Ada"));

            // With no scope given a binding is transient, so two Gets give two engines.
            Assert.NotSame(kernel.Get<IEngine>(), kernel.Get<IEngine>());
            var cabin = kernel.Get<Cabin>();
            // Request scope gives one Light per Get, shared by both constructor arguments, and a
            // new one on the next Get.
            Assert.Same(cabin.A, cabin.B);
            Assert.NotSame(cabin.A, kernel.Get<Cabin>().A);
            Assert.Equal("Ada", kernel.Get<string>());
        }

        [Fact]
        public void New_TakesGivenDependenciesFirst_AndNamedTargetsPickNamedBindings()
        {
            var spare = new Engine();
            var kernel = Kernel(b => b.Bind<IEngine, TurboEngine>(),
                                b => b.Bind<IEngine>().ToConstant(spare).WhenTargetNamed("spare"));

            // The given "Ada" fills the string parameter. The parameter named "spare" takes the
            // constant bound WhenTargetNamed("spare"), while RaceCar's unnamed parameter takes the
            // plain TurboEngine binding.
            var garage = kernel.New<Garage>("Ada");
            Assert.Same(spare, garage.Spare);
            Assert.Equal("Ada", garage.Owner);
            Assert.IsType<TurboEngine>(kernel.New<RaceCar>().Engine);
        }

        [Fact]
        public void Conditions_TheMoreSpecificBindingWins_WhateverTheOrder()
        {
            // The conditioned TurboEngine binding is declared second, yet it wins for RaceCar; Car
            // still gets the plain Engine.
            var kernel = Kernel(b => b.Bind<IEngine, Engine>(),
                                b => b.Bind<IEngine, TurboEngine>().WhenInjectedInto<RaceCar>(),
                                b => b.Bind<Car>().ToSelf(),
                                b => b.Bind<RaceCar>().ToSelf());

            Assert.IsType<TurboEngine>(kernel.Get<RaceCar>().Engine);
            Assert.IsType<Engine>(kernel.Get<Car>().Engine);

            // A condition on the target does not match a request that has none.
            kernel = Kernel(b => b.Bind<IEngine, TurboEngine>(), b => b.Bind<IEngine, Engine>().WhenTargetNamed("spare"));
            // A top-level Get has no target name, so the binding conditioned on "spare" is passed
            // over.
            Assert.IsType<TurboEngine>(kernel.Get<IEngine>());
        }

        [Fact]
        public void Conditions_GroupAndJoinLikeBooleanExpressions()
        {
            // The calls build x > 0 AND (x even OR x == 7). For -2, 2, 3, 7 and 8 this gives false
            // (not positive), true, false (odd and not 7), true (equal to 7) and true.
            var tree = new ExpressionTree<int>();
            tree.When(x => x > 0);
            tree.And();
            tree.Begin();
            tree.When(x => x % 2 == 0);
            tree.Or();
            tree.When(x => x == 7);
            tree.End();

            Assert.Equal(new[] { false, true, false, true, true }, new[] { -2, 2, 3, 7, 8 }.Select(tree.Eval));
        }

        [Fact]
        public void Activations_RunOnEachNewInstance()
        {
            var activated = new List<IEngine>();
            // In singleton scope the instance is created once, so OnActivation runs only on the
            // first Get.
            var kernel = Kernel(b => b.Bind<IEngine, Engine>().InSingletonScope().OnActivation(e => activated.Add(e)));

            var engine = kernel.Get<IEngine>();
            kernel.Get<IEngine>();
            Assert.Equal(new[] { engine }, activated);
        }

        [Fact]
        public void Errors_AMissingBindingAndACycleAreConfigurationErrors()
        {
            var kernel = Kernel(b => b.Bind<Egg>().ToSelf(), b => b.Bind<Chicken>().ToSelf());

            // A type with no binding throws ConfigurationException whose message names that type.
            var missing = Assert.Throws<ConfigurationException>(() => kernel.Get<IEngine>());
            Assert.Contains("IEngine", missing.Message);
            // The cycle's message spells the path that closed the loop, "Egg -> Chicken -> Egg".
            var cycle = Assert.Throws<ConfigurationException>(() => kernel.Get<Egg>());
            Assert.Contains("Egg -> Chicken -> Egg", cycle.Message);
        }

        [Fact]
        public void Dispose_DisposesSingletonsAndConstants()
        {
            var constant = new Light();
            var kernel = Kernel(b => b.Bind<Light>().ToSelf().InSingletonScope(), b => b.Bind<IDisposable>().ToConstant(constant));
            var single = kernel.Get<Light>();

            // Disposing the kernel disposes the singleton it already created and the constant it
            // was given.
            kernel.Dispose();
            Assert.True(single.Disposed);
            Assert.True(constant.Disposed);
        }
    }
}
