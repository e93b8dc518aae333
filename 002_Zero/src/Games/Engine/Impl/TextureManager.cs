/*
 * Loads textures into OpenGL ES 1.1 from bitmaps, from URLs and from atlas entries. It records
 * every GL name it creates in _owners and keeps an estimate of memory used at four bytes per
 * pixel. Atlas entries share one texture per atlas image, cached under a plain ResourceInfo of
 * that path, and each sub-texture gets normalized coordinates into it. On "platform.pause",
 * Invalid marks everything unloaded and deletes the owned GL names, so textures must be loaded
 * again afterwards.
 */
using System;
using System.IO;
using System.Net;
using Android.Graphics;
using Android.Opengl;
using OpenTK.Graphics.ES11;
using Zero.Games.Engine.Impl.Cache;
using System.Collections.Generic;
using System.Diagnostics;
using Zero.Bus;

namespace Zero.Games.Engine.Impl
{
	internal class TextureManager : AbstractResourceManager, ITextureManager
	{
		private int _memoryUsed;

		readonly Dictionary<uint, Texture> _owners = new Dictionary<uint, Texture> ();
		public TextureManager(IResourceRepository repository, IFileService fileService, IBus bus)
			: base(repository, fileService, bus)
		{
			_bus.Subcribe ("platform.pause", OnPaused);
		}

		void OnPaused (object obj)
		{
			Debug.WriteLine ("Texture.Manager.OnPaused");
			Invalid ();
		}

		protected override bool ReloadRequired
		{
			get { return true; }
		}

		public override void Invalid ()
		{
			base.Invalid ();

			foreach (var pair in _cached) {
				pair.Value.Loaded = false;
			}

			foreach (var pair in _owners) {
				pair.Value.Loaded = false;
				Delete (pair.Value);
			}

			_owners.Clear ();
			_memoryUsed = 0;
		}

		public bool TryLoadUrl (string url, out Texture tex)
		{
			Texture t = null;
			try {
				WithStream (url, stream => {
					t = LoadSync (stream);
					_bus.Subcribe ("platform.resume", (obj) => {
						t.Loaded = false;
						t.Reload();
					});

					t.ReloadAction += texture => {
						WithStream(url, s => LoadResource(t, s));
					};
				});
			}
			catch (Exception e) {
				Debugger.Log (0, "TextureMamager", "Load from url fail " + e.Message);
				tex = null;
				return false;
			}
			tex = t;
			return true;
		}

		private void WithStream(string url, Action<Stream> action)
		{
			var request = WebRequest.Create (url);

			using (var response = request.GetResponse()) {
				using (var stream = response.GetResponseStream()) {
					action.Invoke (stream);
				}
			}
		}

		protected override void LoadResource (Texture t, Stream stream)
		{
			using (var bitmap = BitmapFactory.DecodeStream (stream)) {
				LoadSync (t, bitmap);
			}
		}

		protected override void LoadResource (ResourceInfo res, Texture t)
		{
			if (res is SubTextureResourceInfo) {
				var info = (SubTextureResourceInfo)res;
				var key = new ResourceInfo (info.Path);
				var subTex = (SubTexture)t;
				var reference = _cached.GetOrAdd (key, key1 => {
						var texture = subTex.Reference ?? new Texture ();
						LoadResource (key1, texture);
						return texture;
					});
				var stepX = 1.0f / reference.Size.X;
				var stepY = 1.0f / reference.Size.Y;

				subTex.Reference = reference;
				subTex.Loaded = true;
				subTex.Coord = new Quad (info.X * stepX, info.Y * stepY, info.W * stepX, info.H * stepY);
				subTex.Size = new Vector2 (info.OrgW, info.OrgH);
			} else {
				// A plain texture gets a ReloadAction only the first time, so later loads keep the
				// original reload target.
				if (t.ReloadAction == null)
					t.ReloadAction = x => Reload (t, res);
				base.LoadResource (res, t);
			}
		}

		protected override Texture CreatePlaceHolder (ResourceInfo info)
		{
			if (info == null)
				return new Texture();
	 
			Texture t = info is SubTextureResourceInfo ? new SubTexture() : new Texture();
	 
			if (info is SubTextureResourceInfo) {
				var subInfo = (SubTextureResourceInfo) info;
				t.Size = new Vector2 (subInfo.OrgW, subInfo.OrgH);
				var stepX = 1.0f / (subInfo.BigW);
				var stepY = 1.0f / (subInfo.BigH);
				t.Coord = new Quad (subInfo.X * stepX, subInfo.Y * stepY, subInfo.W * stepX, subInfo.H * stepY);
			}
	 
			return t;
		}

		void Reload (Texture texture, ResourceInfo info)
		{
			if (texture is SubTexture) {
				var t = (SubTexture)texture;
				if (t.Reference == null) {
					LoadResource (info, texture);
					return;
				}

				texture = t.Root;
				info = new ResourceInfo (info.Path);
			}
			
			if (texture.Loaded)
				return;
			
			base.LoadResource (info, texture);
		}

		public Texture LoadSync (Bitmap bitmap)
		{
			var tex = new Texture ();
			LoadSync (tex, bitmap);
			return tex;
		}
		
		#region ITextureManager interface implementation

		public void LoadSync (Texture texture, Bitmap bitmap)
		{
			uint id = 0;
			int w = 0;
			int h = 0;

			GL.Enable (All.Texture2D);
			if (texture.Id == 0)
				GL.GenTextures (1, ref id);
			else
				id = texture.Id;
			
			GL.BindTexture (All.Texture2D, id);

			w = bitmap.Width;
			h = bitmap.Height;

			GL.TexParameter (All.Texture2D, All.TextureMinFilter, (int)All.Linear);
			GL.TexParameter (All.Texture2D, All.TextureMagFilter, (int)All.Linear);
			GLUtils.TexImage2D ((int)All.Texture2D, 0 /* level */, bitmap, 0);
			texture.Id = id;
			texture.Size = new Vector2 (w, h);
			texture.Loaded = true;
			texture.Release = Delete;
			_memoryUsed += w * h * 4;

			_owners [id] = texture;
		}

		private void Delete (Texture texture)
		{
			Console.WriteLine ("Delete " + texture.Id);
			if (texture.Id != 0) {
				var id = texture.Id;
				texture.Id = 0;
				if (_owners.ContainsKey (id) && _owners [id] != texture) {
					Console.WriteLine ("invalid detete: " + id);
				} else {
					GL.DeleteTextures (1, ref id);
				}
			}
		}
		
		public int MemoryUsed
		{
			get { return _memoryUsed; }
		}

		#endregion
	}
}
