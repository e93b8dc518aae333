/*
 * Caches avatar images downloaded from URLs in one shared dynamic texture divided into a grid of
 * equal cells, and hands out a sub-texture per URL. Init must run once before Load; it sizes the
 * grid and can load a mask. Load reuses a URL's cell and reloads it once expired; when every cell
 * is taken, it clears the whole texture and starts over, and a platform pause clears it too.
 * Downloads run one at a time: Reload starts one if none is running or queues it, and each
 * completion callback marks the texture modified and starts the next queued download.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Android.Graphics;
using Zero.Bus;
using Zero.Core;
using Bitmap = Android.Graphics.Bitmap;
using BitmapFactory = Android.Graphics.BitmapFactory;

namespace Zero.Games.Engine
{
    public class AvatarLoader : IAvatarLoader
    {
        private DynamicTexture _text;
        private readonly IFileService _fileservice;
        private int _avatarHeight;
        private int _avatarWidth;
        private int _col;
        private int _row;
        private Dictionary<string, Record> _records;
        private bool _inited;
        private Bitmap _mask;

        public AvatarLoader(IFileService fileservice,IBus bus)
        {
            _fileservice = fileservice;

            bus.Subcribe("platform.pause", obj => { Clean(); });
        }

        /// <summary>
        /// Integer division sets the grid, e.g. width 512 with avatarWidth 64 gives 8 columns;
        /// leftover pixels are never used, and a zero avatar size throws.
        /// </summary>
        public void Init(int width, int height, int avatarWidth, int avatarHeight, int cacheInMinute = 5, string mask = "")
        {
            // A second call throws, so the texture and grid are created exactly once.
            if (_inited) throw new InvalidOperationException("Already inited");
            _inited = true;
            _text = new DynamicTexture(width, height);
            _avatarHeight = avatarHeight;
            _avatarWidth = avatarWidth;
            _col = width/avatarWidth;
            _row = height/avatarHeight;
            _cacheInMinute = cacheInMinute;
            _records = new Dictionary<string, Record>();

            if (!string.IsNullOrEmpty(mask))
            {
                // The mask file is decoded, turned into a mask bitmap with CreateMask, and the
                // decoded bitmap is disposed afterwards.
                using (var s = _fileservice.Open(mask))
                {
                    using (var bmp = BitmapFactory.DecodeStream(s))
                    {
                        _mask = bmp.CreateMask();
                    }
                }                
            }
        }

        public Texture Load(string url)
        {
            Record record;
            if (!_records.TryGetValue(url, out record))
            {
                // Capacity is rows times columns; once full, every cached avatar is dropped, so
                // the new URL gets cell 0.
                if (_records.Count >= _row * _col)
                {
                    Clean();
                }
                record = LoadFromUrl(url);
                _records.Add(url, record);
            }
            else
            {
                
                // An expired avatar is downloaded again into its same cell and handed back as a
                // new sub-texture.
                if (record.Expired) Reload(record);
            }
            return record.Texture;
        }

        private void Clean()
        {
            // Clears the pixels and the URL map together, so cell ids restart from zero.
            _text.Canvas.Clear(0, 0, 0, 0);
            _records.Clear();
            _text.Modify();
        }

        private void Reload(Record record)
        {
            Reload(record.Url, record);
        }


        private int _cacheInMinute = 5;

        private Record LoadFromUrl(string url)
        {
            
            // Ids follow insertion order, 0, 1, 2..., and each id maps to one grid cell.
            var record = new Record(_cacheInMinute) { Id = _records.Count, Url = url };
            Reload(url,record);
            return record;
        }

        private Queue<Action> _queue = new Queue<Action>();
        private bool _isLoading = false;
        private readonly object _sync = new object();

        private void Reload(string url, Record record)
        {
            Debug.WriteLine("AvatarLoader.Load {0}".FormatWith(url));
            int r = 0, c = 0;
            // Id 10 with 8 columns gives row 1 and column 2, so px = 2 * avatarWidth; id 0 keeps
            // cell (0, 0).
            if (record.Id > 0)
            {
                r = record.Id / _col;
                c = record.Id - r * _col;
            }

            var px = c * _avatarWidth;
            int py = r * _avatarHeight;
            // Assigning Texture also pushes the record's expiry forward by the cache period.
            record.Texture = _text.CreateSub(px, py, _avatarWidth, _avatarHeight);


            // _sync guards both _queue and _isLoading, which the completion callback also reads
            // and changes.
            lock (_sync)
            {
                if (_isLoading)
                {
                    // The queued closure captures this cell's coordinates, so it draws into the
                    // right cell when it runs later.
                    _queue.Enqueue(() => LoadTo(url, px, py));
                }
                else
                {
                    _isLoading = true;
                    LoadTo(url, px, py);
                }
            }
        }

        private void LoadTo(string url, int px, int py)
        {
            Debug.WriteLine("LoadAvatar {0}", url);
            try
            {
                // Runs when a download finishes: it marks the texture modified so it is uploaded
                // again, then hands off to the next queued load or clears the loading flag.
                Action act = () =>
                       {
                           Debug.WriteLine("LoadAvatar Done " + url);
                           _text.Modify();
                           Action newAct = null;
                           lock (_sync)
                           {
                               if (_queue.Count > 0) newAct = _queue.Dequeue();
                               else _isLoading = false;
                           }
                           // The next load starts outside the lock, so its own completion can take
                           // the lock again.
                           if (newAct != null) newAct();
                       };
                // The mask variant is used only when Init was given a mask file.
                if (_mask == null)
                    _text.Canvas.DrawImageFromUrl(url, px, py, _avatarWidth, _avatarHeight, act);
                else
                    _text.Canvas.DrawImageFromUrl(url, px, py, _avatarWidth, _avatarHeight, _mask, act);
            }
            catch (Exception ex)
            {
                // An exception thrown while starting the draw is only logged.
                Debug.WriteLine("Unable to load avatar " + ex.Message);
            }
        }

        public void Save()
        {
            _text.Save();
        }

        /// <summary>
        /// Tracks one URL's cell id and sub-texture; before Texture is first set, the expiry is the
        /// default DateTime, so Expired reads true.
        /// </summary>
        private class Record
        {
            private readonly int _cache;
            private Texture _texture;
            private DateTime _expiredTime;

            public Record(int cache) {
                _cache = cache;
            }

            public Texture Texture
            {
                get { return _texture; }
                set {
                    _texture = value;
                    _expiredTime = DateTime.Now.AddMinutes(_cache);
                }
            }

            public int Id { get; set; }

            public bool Expired
            {
                get { return DateTime.Now > _expiredTime; }
            }

            public string Url { get; set; }
        }
    }
}
