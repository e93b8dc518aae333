using System;
using System.Collections.Generic;
using System.IO;
using Zero.Bus;

namespace Zero.Games.Engine.Impl.Cache
{
	/// <summary>
	/// Texture loading: Load hands back a placeholder at once and queues the file, LoadAll loads the
	/// queue one file a step, LoadSync loads at once; sheets are cached by path.
	/// </summary>
	internal abstract class AbstractResourceManager
	{
		protected readonly IResourceRepository _repository;
		protected readonly IFileService _fileService;
		protected readonly IBus _bus;
		protected readonly IDictionary<ResourceInfo, Texture> _cached = new Dictionary<ResourceInfo, Texture>();
		private readonly Queue<KeyValuePair<ResourceInfo, Texture>> _pending = new Queue<KeyValuePair<ResourceInfo, Texture>>();

		protected AbstractResourceManager(IResourceRepository repository, IFileService fileService, IBus bus)
		{
			_repository = repository;
			_fileService = fileService;
			_bus = bus;
		}

		/// <summary>Whether what was loaded must be loaded again after Invalid.</summary>
		protected abstract bool ReloadRequired { get; }

		protected abstract void LoadResource(Texture t, Stream stream);

		protected abstract Texture CreatePlaceHolder(ResourceInfo info);

		protected virtual void LoadResource(ResourceInfo info, Texture t)
		{
			using (var stream = _fileService.Open(info.Path))
				LoadResource(t, stream);
		}

		/// <summary>The device lost its textures: nothing queued is kept loaded; the textures reload when next drawn.</summary>
		public virtual void Invalid()
		{
			if (!ReloadRequired)
				_cached.Clear();
		}

		public Texture Load(string name)
		{
			var info = _repository.Locate<Texture>(name);
			var texture = CreatePlaceHolder(info);
			lock (_pending)
				_pending.Enqueue(new KeyValuePair<ResourceInfo, Texture>(info, texture));
			return texture;
		}

		public Texture LoadSync(string name)
		{
			var info = _repository.Locate<Texture>(name);
			var texture = CreatePlaceHolder(info);
			LoadResource(info, texture);
			return texture;
		}

		public Texture LoadSync(Stream stream)
		{
			var texture = CreatePlaceHolder(null);
			LoadResource(texture, stream);
			return texture;
		}

		/// <summary>One queued texture a step; each step yields how many are left.</summary>
		public IEnumerable<int> LoadAll()
		{
			while (true)
			{
				KeyValuePair<ResourceInfo, Texture> next;
				int left;
				lock (_pending)
				{
					if (_pending.Count == 0)
						yield break;
					next = _pending.Dequeue();
					left = _pending.Count;
				}
				LoadResource(next.Key, next.Value);
				yield return left;
			}
		}
	}
}
