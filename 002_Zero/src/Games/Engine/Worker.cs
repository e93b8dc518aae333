using System;
using System.Collections.Generic;

namespace Zero.Games.Engine
{
    internal class Worker : IWorker
    {
        private int _time;

        public void Dispose()
        {
        }

        public void Reload()
        {
        }

        public void Load()
        {
        }

        /// <summary>
        /// Time is only the sum of ms passed here; a task runs on the first update where the total
        /// reaches RunAt.
        /// </summary>
        public void DoUpdate(int ms)
        {
            _time += ms;
            // Due records are copied first because a HashSet cannot be changed while it is being
            // enumerated.
            var list = new List<Record>();
            lock(_records)
            {
                foreach(var record in _records)
                {
                    if(record.RunAt <= _time)
                    {
                        list.Add(record);
                    }
                }
            }

            foreach(var record in list)
            {
                // A task leaves the set before it runs, so one that throws is not run again; it
                // stops the loop, and the remaining due tasks run at the next update.
                lock(_records)
                    _records.Remove(record);
                record.Action();
            }
        }

        private readonly HashSet<Record> _records = new HashSet<Record>();

        public void Run(Action action, int delay = 0)
        {
            lock(_records)
            {
                _records.Add(new Record
                    {
                        Action = action,
                        RunAt = _time + delay
                    });
            }
        }

        private class Record
        {
            public Action Action;
            public int RunAt;
        }
    }
}
