/*
 * Describes a rectangle (X, Y, W, H) inside an atlas image at Path. OrgW and OrgH are the size the
 * resulting texture reports, and BigW and BigH are the atlas size, set after construction.
 */
using System;

namespace Zero.Games.Engine.Impl
{
	internal class SubTextureResourceInfo : ResourceInfo
	{
		public readonly int X;
		public readonly int Y;
		public readonly int W;
		public readonly int H;
 
		public readonly int OrgW;
		public readonly int OrgH;
 
		public int BigW;
		public int BigH;
 
		public SubTextureResourceInfo (string path, int x, int y, int w, int h, int orgW, int orgH)
			: base(path)
		{
			X = x;
			Y = y;
			W = w;
			H = h;
			OrgW = orgW;
			OrgH = orgH;
		}

		public override bool Equals (object obj)
		{
			var other = obj as SubTextureResourceInfo;
			if (other == null)
				return false;

			return Path.Equals (other.Path) && X == other.X && Y == other.Y && W == other.W && H == other.H;
		}

		public override int GetHashCode ()
		{
			return Path.GetHashCode() ^ X*31 ^ Y*67 ^ W*113 ^ H*6587;
		}
	}
}
