namespace Zero.Games.Engine.Impl
{
	/// <summary>Finds a texture's sheet and place from the index Images/all.mm.</summary>
	internal interface ITextureLocator : IResourceLocator { }

	/// <summary>Finds a font file for the screen's size.</summary>
	internal interface IFontLocator : IResourceLocator { }
}
