/*
 * Registers the Android implementations of the engine's graphics, texture, file, text box, media,
 * activity and avatar services with the kernel. Each is bound in singleton scope so that one
 * instance is shared.
 */
using Zero.Core.Kernel;
using Zero.Games.Engine.OpenGL;
using Zero.Games.Engine.Impl;

namespace Zero.Games.Engine
{
	public class AndroidModule : AbstractModule
	{
		protected override void Configure()
		{
			Bind<IOpenGL, OpenGLEs11>().InSingletonScope();
			Bind<IGraphicsDevice, OpenGLCanvas>().InSingletonScope();
			Bind<ITextureManager, TextureManager>().InSingletonScope();
			Bind<IFileService, AndroidFileService>().InSingletonScope();
			Bind<ITextBoxContainer, TextBoxContainer>().InSingletonScope();
			Bind<IMediaPlayer, AndroidMediaPlayer>().InSingletonScope();
			Bind<IAppActivity, AppActivity>().InSingletonScope();
			Bind<IAvatarLoader, AvatarLoader>().InSingletonScope();
		}
	}
}
