/*
 * Kernel module that binds the engine's services. It derives the scale between the design
 * resolution and the device screen into an EngineContext. It then registers the engine, input,
 * worker, root container, animations, connection, monitor, profiler, resource, texture, font and
 * analytics services, mostly as singletons.
 */
using System;
using System.Diagnostics;
using Zero.Bus;
using Zero.Core.Kernel;
using Zero.Core.Threading;
using Zero.Games.Engine.Components;
using Zero.Games.Engine.Impl;
using Zero.Games.Engine.Inputs;
using Zero.Games.Engine.Tracking;

namespace Zero.Games.Engine 
{
    class GameEngineModule : AbstractModule
    {
        private readonly int _width;
        private readonly int _height;
        private readonly int _fps;
        private readonly int _viewWidth;
        private readonly int _viewHeight;
        private readonly int _preloadMemory;

        public GameEngineModule(int width, int height, int fps, int viewWidth, int viewHeight, int preloadMemory)
        {
            _width = width;
            _height = height;
            _fps = fps;
            _viewWidth = viewWidth;
            _viewHeight = viewHeight;
            _preloadMemory = preloadMemory;
            Debug.WriteLine("Resolution {0},{1}", _width, _height);
            Debug.WriteLine("ActualResolution {0},{1}", _viewWidth, _viewHeight);
        }

        protected override void Configure() {
            // One uniform scale that fits the design inside the view: for a 1920 by 1080 view and
            // a 960 by 640 design, the two factors are 2.0 and 1.6875, and r is 1.6875.
            var r = Math.Min(_viewWidth * 1.0f / _width, _viewHeight * 1.0f / _height);

            var context = new EngineContext {
                Resolution = new Vector2(_width, _height),
                ActualResolution = new Vector2(_viewWidth, _viewHeight),
                Ratio = new Vector2(r, r),
            };
            
            Debug.WriteLine("Ratio " + context.Ratio);
            
            // ActualResolution becomes the screen size in design units, 1920 by 1080 giving about
            // 1138 by 640, so one axis matches the design exactly and the other has extra room.
            context.ActualResolution = context.ActualResolution / context.Ratio;
            
            Debug.WriteLine("Fix ActureResolution " + context.ActualResolution);
            var cr = context.Resolution * context.Ratio;
            context.Padding = (context.ActualResolution - cr) * 0.5f;
            context.Padding = Vector2.Zero;

            Bind<IThreadPool, FakeThreadPool>().InSingletonScope();
            
            Bind<EngineContext>().ToConstant(context);

            //设置为单例，游戏帧需要保证贞的连续性
            Bind<IGameEngine, GameEngine>().InSingletonScope();

            //最先输入
            var input = new Input(context);
            // One Input object serves both as IInput and as the touch event processor.
            Bind<IInput>().ToConstant(input);
            Bind<ITouchEventProcessor>().ToConstant(input);
            
            Bind<IWorker, Worker>().InSingletonScope();
            // Each component provider returns the singleton of its service interface, so the
            // IEngineComponent and the service are one object.
            Bind<IEngineComponent> ().ToProvider (() => Container.Get<IKernel>().Get<IWorker>());
            
            Bind<IComponentContainer, RootContainer>().InSingletonScope();
            Bind<IEngineComponent>().ToProvider(() => Container.Get<IKernel>().Get<IComponentContainer>());

            //场景管理优先组件加载个更新
            Bind<ISceneContainer>().ToProvider(() => Container.Get<IKernel>().Get<IComponentContainer>());

            Bind<IAnimationMaster, AnimationMaster>().InSingletonScope();
            Bind<IEngineComponent>().ToProvider(() => Container.Get<IKernel>().Get<IAnimationMaster>());

            Bind<IEngineComponent, ConnectionComponent>().InSingletonScope();
            Bind<IEngineComponent, MonitorComponent>().InSingletonScope();
            Bind<IEngineComponent, Profiler>().InSingletonScope();

            Bind<IResourceRepository, SmartResourceRepository>().InSingletonScope();
            Bind<ITextureLocator, TextureLocator>().InSingletonScope();
            Bind<IFontLocator, FontLocator>().InSingletonScope();

            Bind<IFontFactory, FontFactory>().InSingletonScope();
            
            Bind<IGoogleAnalytic, GoogleAnalytic>().InSingletonScope();
        }

    }
}
