/*
 * Builds, at construction, a lookup from "group.child" names to atlas rectangles by reading the
 * binary index Images/all.mm. Locate tries the current scene's group first and then the shared
 * group, and throws when neither has the name.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Zero.Games.Engine.Impl
{
	internal class TextureLocator : ITextureLocator
	{
		private const string ArchiveName = "all.mm";
		private readonly EngineContext _context;
		private readonly IFileService _fileService;
		private readonly Dictionary<string, SubTextureResourceInfo> _map;
		private readonly IList<string> _shared;

		public TextureLocator(EngineContext context, IFileService fileService)
		{
			_map = new Dictionary<string, SubTextureResourceInfo>();
			_shared = new List<string> { "share" };
			_context = context;
			_fileService = fileService;
			ReadArchive(ArchiveName);
		}

		private void ReadArchive(string name)
		{
			Console.WriteLine("Name = " + name);

			var path = Path.Combine("Images", name);
			using (var stream = _fileService.Open(path))
			{
				using (var br = new BinaryReader(stream))
				{
					var count = br.ReadInt32();
					for (var i = 0; i < count; i++)
					{
						var gname = br.ReadString();
						var childCount = br.ReadInt32();
						var bigW = br.ReadInt32();
						var bigH = br.ReadInt32();
						br.ReadInt32(); // unused
						for (var j = 0; j < childCount; j++)
						{
							var childName = br.ReadString().ToLower();
							// Lowercases the child name and strips everything from its last '.',
							// so "Button.png" becomes "button". A name without '.' makes Substring
							// throw.
							childName = childName.Substring(0, childName.LastIndexOf('.'));
							var x = br.ReadInt32();
							var y = br.ReadInt32();
							var w = br.ReadInt32();
							var h = br.ReadInt32();
							var orgw = br.ReadInt32();
							var orgh = br.ReadInt32();
							
							try {
								var info = new SubTextureResourceInfo(Path.Combine("Images", gname + ".mm.png"), x, y, w, h, orgw, orgh);
								info.BigW = bigW;
								info.BigH = bigH;
								var key = gname.ToLower();
								// Every group whose lowercased name starts with "share" is stored
								// under the single key "share". A later entry with the same child
								// name overwrites an earlier one.
								if (key.StartsWith("share"))
									key = "share";
								
								// Example: group "Menu" with child "Button.png" is stored as
								// "menu.button", pointing at Images/Menu.mm.png.
								_map[key + "." + childName] = info;
							} catch (Exception) {
								Console.WriteLine("Group name = " + gname);
								Console.WriteLine("BigW = " + bigW + ", BigH = " + bigH);
								throw;
							}
						}
					}
				}
			}
		}

		public ResourceInfo Locate(string name)
		{
			var search = new List<string>();
			if (_context.CurrentScene != null)
				search.Add(_context.CurrentScene.ToLower());
			search.AddRange(_shared);
			foreach (var s in search)
			{
				var n = s + "." + name.ToLower();
				SubTextureResourceInfo info;
				if (_map.TryGetValue (n, out info)) {
					return info;
				}
			}
			throw new ApplicationException ("Resource not found: " + name);
		}
	}
}
