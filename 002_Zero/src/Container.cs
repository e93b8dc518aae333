namespace Zero
{
	/// <summary>
	/// The container of the running kernel, for code the kernel does not build.
	/// </summary>
	public static class Container
	{
		public static Zero.Core.IContainer Instance { get; set; }
	}
}
