/*
 * Plays named media on a fixed set of five workers made by a subclass, and loads the data on
 * demand through the subclass's TryLoad. Play first looks for a free worker and drops the request
 * when every worker is busy. Only then does it fetch the data through a cache of Records, which
 * each lookup clears of expired entries before reading. The volume is kept here and pushed to
 * every worker, both at construction and on each change.
 */
using System;
using System.Collections.Concurrent;
using System.IO;

namespace Zero.Games.Engine
{
    abstract class AbsMediaPlayer<T> : IMediaPlayer
    {
        private const int MaxPlayer = 5;
        private const int ResourceExpiredTime = 0;//In Minute

        /// <summary>
        /// Five slots, each filled once by CreateWorker; TryGetFreePlayer returns the
        /// lowest-indexed free one.
        /// </summary>
        private IAudioPlayerWorker<T>[] _players = new IAudioPlayerWorker<T>[5];
        private ConcurrentDictionary<string, Record> _loadeds = new ConcurrentDictionary<string, Record>();
        private int _volumn = 50;

        class Record
        {
            internal T Data;
            private DateTime ExpiredDate;

            public Record(T data)
            {
                Data = data;
                // With ResourceExpiredTime at 0 a record counts as expired from the moment it is
                // made, so the next CleanResources removes it and the media is loaded again.
                ExpiredDate = DateTime.Now.AddMinutes(ResourceExpiredTime);
            }

            internal bool Expired { get { return DateTime.Now >= ExpiredDate; } }
        }  
        
        public AbsMediaPlayer()
        {
            // CreateWorker is called from this base constructor, before the body of any derived
            // constructor has run.
            for (int i = 0; i < _players.Length; i++) {
                IAudioPlayerWorker<T> p = CreateWorker(i);
                p.Volumn = Volumn;
                _players[i] = p;
            }
        }

        protected abstract IAudioPlayerWorker<T> CreateWorker(int id);

        public void Play(string media, int loop)
        {
            IAudioPlayerWorker<T> player;
            if (!TryGetFreePlayer(out player)) {
                return;
            }

            Record data;
            // When every worker is busy, the method has already returned silently above; a media
            // that cannot be loaded is the case that throws.
            if (!TryGetFile(media, out data)) throw new FileNotFoundException(media);

            player.Play(data.Data, loop);
        }

        bool TryGetFile(string media, out Record data)
        {
            CleanResources();
            if (_loadeds.TryGetValue(media, out data))
            {
                return true;
            }

            // If another thread cached the same key in the meantime, TryAdd fails, but the record
            // loaded here is still returned and played.
            if(TryLoad(media, out data)) {
                _loadeds.TryAdd(media, data);
                return true;
                
            }
            return false;
        }
        
        protected abstract bool TryLoad(string media, out T data);

        bool TryLoad(string media, out Record r)
        {
            T data;
            if (TryLoad(media, out data)) {
                r = new Record(data);
                return true;
            }
            r = null;
            return false;
        }
        
        void CleanResources()
        {            
            var list = new System.Collections.Generic.List<string>();
            foreach (var pair in _loadeds) {
                if (pair.Value.Expired) list.Add(pair.Key);
            }

            Record record;
            for (int i = 0; i < list.Count; i++)
            {
                _loadeds.TryRemove(list[i], out record);
            }
        }

        bool TryGetFreePlayer(out IAudioPlayerWorker<T> player)
        {
            for (int i = 0; i < _players.Length; i++)
            {
                if (_players[i].Free) {
                    player = _players[i];
                    return true;
                }
            }
            player = null;
            return false;
        }

        public int Volumn {
            get { return _volumn; }
            set {
                _volumn = value;
                for (int i = 0; i < _players.Length; i++)
                {
                    _players[i].Volumn = value;
                }
            }
        }
    }

    
}
