/*
 * Answers resource requests by type: Locate sends IFont to the font locator and Texture to the
 * texture locator. Open ignores the type and opens the name through the file service.
 */
using System;
using System.IO;

namespace Zero.Games.Engine.Impl
{
	internal class SmartResourceRepository : IResourceRepository
	{
		private readonly IFontLocator _fontLocator;
		private readonly ITextureLocator _textureLocator;
		private readonly IFileService _fileService;
 
		public SmartResourceRepository(IFontLocator fontLocator, ITextureLocator textureLocator, IFileService fileService)
		{
			_fontLocator = fontLocator;
			_textureLocator = textureLocator;
			_fileService = fileService;
		}

		public Stream Open<T> (string name) where T : IResource
		{
			return _fileService.Open(name);
		}

		public ResourceInfo Locate<T> (string name) where T : IResource
		{
			var locator = GetLocator<T>();
			return locator.Locate(name);
		}

		private IResourceLocator GetLocator<T>()
		{
			var type = typeof (T);
			if (type == typeof (IFont))
			{
				return _fontLocator;
			}
			
			if (type == typeof (Texture))
			{
				return _textureLocator;
			}
			
			throw new NotSupportedException("Unknow resource type: " + type);
		}
	}
}
