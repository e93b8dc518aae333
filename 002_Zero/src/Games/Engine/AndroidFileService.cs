/*
 * Serves engine file requests from the app's bundled Android assets through the current activity's
 * asset manager.
 */
using System;
using Android.Content;
using System.IO;
using Android.Graphics;
using System.Collections.Generic;
using Zero;


namespace Zero.Games.Engine
{
	public class AndroidFileService : IFileService
	{
		public Stream Open(string path)
		{
			try
			{
				return Platform.Activity.Assets.Open(path);
			}
			catch (Exception)
			{
				// If opening fails for any reason, it retries once with every ".png" in the path
				// replaced by ".jpg"; a second failure propagates.
				return Platform.Activity.Assets.Open(path.Replace(".png", ".jpg"));
			}
		}

		public bool Exists(string path)
		{
			return true;
		}

		public IList<string> Files(string path)
		{
			return Platform.Activity.Assets.List(path);
		}

		public IList<string> Directories(string path)
		{
			return Platform.Activity.Assets.List(path);
		}
	}
}
