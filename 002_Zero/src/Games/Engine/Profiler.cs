/*
 * Engine component that sends engine events to a TCP collector at Address and Port. The bus hands
 * each EngineEvent to Collect, which queues it under a lock. Every DoUpdate drains the queue and
 * writes the events as name and value pairs when connected, and drops them otherwise. While
 * disconnected, a connection is tried once more than 2000 ms of frame time has built up; a failed
 * write marks the link down until the next try.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;

using Zero.Bus;

namespace Zero.Games.Engine
{
    public class Profiler : IEngineComponent
    {
        private readonly IBus _bus;
        private BinaryWriter _writer;
        private bool _connected;
        private readonly Queue<EngineEvent> _events = new Queue<EngineEvent>();
        private int _stack;

        /// <summary>Where the profiler's collector listens.</summary>
        public static string Address = "192.168.1.250";
        public static int Port = 30000;

        public Profiler(IBus bus)
        {
            _bus = bus;
            _bus.Subcribe<EngineEvent>(Collect);
        }

        private void Collect(EngineEvent e)
        {
            // The queue is touched only under this lock, here and when DoUpdate drains it.
            lock (_events) {
                _events.Enqueue(e);
            }
        }

        public void Dispose()
        {            
        }

        public void Reload() {
        }

        public void Load()
        {
            Console.WriteLine("Profiler.Load()");
            var store = IsolatedStorageFile.GetStore(IsolatedStorageScope.User | IsolatedStorageScope.Application, null, null);
        }

        public void DoUpdate(int ms)
        {
            _stack += ms;
            // With 16 ms frames the total passes 2000 on the 126th frame (2016 ms); it resets
            // whether or not a connection is tried.
            if(_stack > 2000)
            {
                _stack = 0;
                if(!_connected) {
                    try {
                        var socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                        // The connect waits at most 100 ms, so an unreachable collector does not
                        // stall the frame for seconds.
                        if(!socket.ConnectAsync(IPAddress.Parse(Address), Port).Wait(100)) {
                            socket.Dispose();
                            throw new TimeoutException();
                        }
                        // Reads and writes give up after 20 ms and throw, which the write loop
                        // below treats as a lost connection.
                        socket.ReceiveTimeout = 20;
                        socket.SendTimeout = 20;
                        var stream = new NetworkStream(socket);
                        
                        _writer = new BinaryWriter(stream);
                        _connected = true;
                    } catch(Exception) {
                        _connected = false;
                    }
                }
            }
             
            var array = new List<EngineEvent>();
            lock(_events) {
                while(_events.Count > 0) array.Add(_events.Dequeue());
            }
             
            // Events drained while disconnected are discarded here, not kept for later.
            if(!_connected) return;
            
            try {
                foreach (EngineEvent e in array) {
                    _writer.Write(e.Name);
                    _writer.Write(e.Value);
                }
            }
            catch {
                _connected = false;
            }
        }
    }
}
