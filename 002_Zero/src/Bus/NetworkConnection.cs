/*
 * Frames messages over a connected socket, putting each serialized MessagePacket behind a 4-byte
 * length prefix. Receiving is a chain of ReceiveAsync calls: AsyncReadDone appends bytes to
 * _pendingRead, ProcessReceive cuts them into frames with a Header/Body state machine, and
 * ProcessReceivePackage deserializes each frame and publishes its message on the bus. Sending goes
 * through _sendQueue: Send enqueues, and if no send is running, BeginSend packs queued packets
 * into _writeBuffer, Sent and AsyncSendDone push the bytes out, and the next batch is then packed.
 * Losing the link raises Disconnect at most once through MaybeDisconnect, and Dispose stops both
 * chains.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net.Sockets;
using System.Threading;
using Zero.Core.Serialization;

namespace Zero.Bus
{
    internal class NetworkConnection : IConnection
    {
        /// <summary>
        /// MessageSize is a soft limit: BeginSend stops adding packets to a batch once the written
        /// bytes reach it. BufferSize bounds both a whole batch and an incoming frame length.
        /// </summary>
        private const int MessageSize = 4096;
        private const int BufferSize = 8192;

        private readonly Socket _socket;
        private readonly CompactSerializer _serializer;
        private readonly IBus _bus;
        /// <summary>
        /// Body length of the frame being awaited, taken from its 4-byte header.
        /// </summary>
        private int _size;
        /// <summary>
        /// Index just past the packed bytes in _writeBuffer. A value of 0 means no batch is in
        /// flight, so BeginSend packs a new one.
        /// </summary>
        private int _writeIndex;
        /// <summary>
        /// Counts the bytes of the current batch the socket has already taken.
        /// </summary>
        private int _sent;
        private bool _disposing;
        private SocketAsyncEventArgs _receiveArgs;
        private SocketAsyncEventArgs _sendArgs;
        private bool _disconnected;
        private readonly byte[] _writeBuffer = new byte[BufferSize];
        private readonly byte[] _readBuffer = new byte[BufferSize];
        /// <summary>
        /// Holds received bytes not yet consumed as a whole frame, so a header or body split across
        /// reads is completed by later reads.
        /// </summary>
        private readonly List<byte> _pendingRead = new List<byte>();
        private readonly Queue<MessagePacket> _sendQueue = new Queue<MessagePacket>();
        private State _state = State.Header;
        /// <summary>
        /// True while a send chain runs; it is read and changed only under the _sendQueue lock.
        /// </summary>
        private volatile bool _sending = false;

        public NetworkConnection(Socket socket, CompactSerializer serializer, IBus bus)
        {
            _socket = socket;
            _serializer = serializer;
            _bus = bus;

            _sendArgs = new SocketAsyncEventArgs();
            _sendArgs.SetBuffer(_writeBuffer, 0, BufferSize);
            _sendArgs.Completed += AsyncSendDone;

            _receiveArgs = new SocketAsyncEventArgs();
            _receiveArgs.SetBuffer(_readBuffer, 0, BufferSize);
            _receiveArgs.Completed += AsyncReadDone;

            // The first receive starts on a pool thread, so a synchronous completion does not run
            // inside the constructor.
            ThreadPool.QueueUserWorkItem(x => BeginReceive());

            // Logs each published socket exception with the stack trace of every inner exception
            // in turn.
            _bus.Subcribe("system.socket.exception", obj =>
            {
                var info = (Tuple<string, Exception>) obj;
                var exception = info.Item2;
                Debug.WriteLine("[{0}] system.socket.exception {1} {2}", DateTime.Now, info.Item1, exception.Message);
                while (exception != null)
                {
                    Debug.WriteLine("\t " + exception.StackTrace);
                    exception = exception.InnerException;
                }
            });
        }

        public int Application { get; set; }

        public event Action<IConnection> Disconnect;

        private void AsyncReadDone(object sender, SocketAsyncEventArgs socketEvent)
        {
            if (_disposing) return;

            // On a socket that is no longer connected, a 0-byte result raises Disconnect. Any
            // other result just ends the receive chain.
            if (!_socket.Connected)
            {
                try
                {
                    if (socketEvent.BytesTransferred == 0)
                        MaybeDisconnect();
                }
                catch (ObjectDisposedException)
                {
                }
                catch (Exception e)
                {
                    _bus.Publish("system.socket.exception", Tuple.Create("EndReceive", e));
                    MaybeDisconnect();
                }
                return;
            }

            try
            {
                var received = socketEvent.BytesTransferred;
                if (received == 0)
                {
                    // A 0-byte read is the peer closing the link.
                    MaybeDisconnect();
                    return;
                }
                // Data is copied out of _readBuffer at once, because ProcessReceive reuses that
                // buffer as scratch for frame bodies.
                for (var i = 0; i < received; i++)
                {
                    _pendingRead.Add(_readBuffer[i]);
                }
                // ProcessReceive always returns true, so every read that delivered data queues the
                // next receive.
                if (ProcessReceive())
                {
                    // The next receive is queued on the pool so synchronous completions do not
                    // deepen the stack; a connection disposed meanwhile stops receiving.
                    ThreadPool.QueueUserWorkItem(x =>
                    {
                        try
                        {
                            BeginReceive();
                        }
                        catch (ObjectDisposedException)
                        {
                        }
                    });
                }
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception e)
            {
                _bus.Publish("system.socket.exception", Tuple.Create("EndReceive", e));
                MaybeDisconnect();
            }
        }

        private void MaybeDisconnect()
        {
            // Without a Disconnect subscriber nothing happens and _disconnected stays false, so a
            // later call with a subscriber can still raise the event.
            if (_disconnected || _disposing || Disconnect == null) return;

            // Set before the shutdown and the event, so later calls from the read or send path
            // return at the first check.
            _disconnected = true;
            if (_socket.Connected)
            {
                _socket.Shutdown(SocketShutdown.Both);
                _socket.Dispose();
            }
            Disconnect(this);
        }

        private void AsyncSendDone(object sender, SocketAsyncEventArgs socketEvent)
        {
            try
            {
                Debug.WriteLine("Send {0} byte, {1}", socketEvent.BytesTransferred, socketEvent.SocketError);
                // Example: a 300-byte batch whose first send takes 200 bytes leaves _sent at 200.
                // BeginSend then skips packing because _writeIndex is not 0, and Sent sends the
                // last 100 bytes from offset 200.
                _sent += socketEvent.BytesTransferred;
                if (_sent < _writeIndex)
                {
                    BeginSend();
                    return;
                }

                // The buffer has gone out: BeginSend packs the queued packets, or with none left
                // clears the sending flag under the queue's lock.
                _writeIndex = 0;
                BeginSend();
            }
            catch (Exception e)
            {
                _bus.Publish("system.socket.exception", Tuple.Create("EndSend", e));
            }
        }

        private void BeginReceive()
        {
            if (_disposing) return;

            if (_socket.Connected)
            {
                Debug.WriteLine("[{0}] Begin Receive", DateTime.Now);
                Receive();
            }
            else
            {
                Debug.WriteLine("[{0}] Socket disconnect!!", DateTime.Now);
                MaybeDisconnect();
            }
        }

        private void Receive()
        {
            _receiveArgs.SetBuffer(_readBuffer, 0, BufferSize);
            if (!_socket.ReceiveAsync(_receiveArgs))
                AsyncReadDone(_socket, _receiveArgs);
        }

        /// <summary>
        /// Loops until neither a full header nor a full body is waiting, so one read can yield
        /// several frames or none.
        /// </summary>
        private bool ProcessReceive()
        {
            bool done;
            do
            {
                done = true;
                if (_state == State.Header)
                {
                    if (_pendingRead.Count >= 4)
                    {
                        done = false;
                        _state = State.Body;
                        _pendingRead.CopyTo(0, _readBuffer, 0, 4);
                        // The prefix is in the host's byte order, matching BitConverter.GetBytes
                        // on the send side. Example: bytes for 96 set _size to 96, and the state
                        // waits for 96 body bytes.
                        _size = BitConverter.ToInt32(_readBuffer, 0);
                        // The thrown exception reaches AsyncReadDone, which publishes it and
                        // disconnects. A length of 0 is allowed and yields an empty body.
                        if (_size < 0 || _size > BufferSize)
                            throw new InvalidDataException("Invalid message length: " + _size);
                        _pendingRead.RemoveRange(0, 4);
                    }
                }
                else if (_pendingRead.Count >= _size)
                {
                    done = false;
                    _state = State.Header;
                    // The body is taken out of _pendingRead before it is parsed, so a frame that
                    // fails to parse is still consumed and the next header stays aligned.
                    _pendingRead.CopyTo(0, _readBuffer, 0, _size);
                    _pendingRead.RemoveRange(0, _size);
                    ProcessReceivePackage();
                }
            } while (!done);
            return true;
        }

        private void ProcessReceivePackage()
        {
            try
            {
                // A parse or publish error is logged and dropped here, and the connection keeps
                // receiving.
                var packet = (MessagePacket) _serializer.Read(new MemoryStream(_readBuffer, 0, _size));
                var message = packet.Message;
                Debug.WriteLine("[{0}] Receive: {1}", DateTime.Now, message);
                _bus.PublishMessage(message);
            }
            catch (Exception e)
            {
                Debug.WriteLine("[{0}] Receive pacakge exception : {1}", DateTime.Now, e.Message);
                Debug.WriteLine(e.Source);
                Debug.WriteLine(e.StackTrace);
            }
        }

        public void Send(object msg, int app = 0)
        {
            if (app <= 0) app = Application;
            var packet = new MessagePacket { Message = msg, Application = app };
            lock (_sendQueue)
            {
                _sendQueue.Enqueue(packet);
                // Only the caller that finds _sending false starts BeginSend; later callers leave
                // their packet to the running chain.
                if (_sending) return;
                _sending = true;
            }
            BeginSend();
        }

        private void BeginSend()
        {
            // Packing happens only when the previous batch has gone out in full.
            if (_writeIndex == 0)
            {
                // A MemoryStream over a fixed array cannot grow, so writing past its end throws
                // NotSupportedException.
                var stream = new MemoryStream(_writeBuffer);
                MessagePacket packet;
                do
                {
                    packet = null;
                    lock (_sendQueue)
                    {
                        if (_sendQueue.Count > 0)
                            packet = _sendQueue.Peek();
                    }
                    if (packet != null)
                    {
                        var start = _writeIndex;
                        try
                        {
                            // reserve room for the length prefix
                            stream.Write(_writeBuffer, 0, 4);
                            _serializer.Write(stream, packet);
                        }
                        catch (NotSupportedException) when (start > 0)
                        {
                            // The packet does not fit after the ones before it: the batch ends
                            // before it, and it stays queued to lead the next one.
                            _writeIndex = start;
                            break;
                        }
                        _writeIndex = (int) stream.Position;
                        // Example: with start 0 and a 96-byte packet the stream ends at 100, and a
                        // prefix of 96 overwrites the four reserved bytes.
                        var length = BitConverter.GetBytes(_writeIndex - start - 4);
                        Array.Copy(length, 0, _writeBuffer, start, 4);
                        // Once a batch reaches 4096 bytes, the packet just written is dequeued and
                        // the batch closes. The remaining packets wait for the next batch.
                        if (_writeIndex >= MessageSize)
                        {
                            Debug.WriteLine("Buffer is full");
                            lock (_sendQueue)
                            {
                                if (_sendQueue.Count > 0)
                                    _sendQueue.Dequeue();
                            }
                            break;
                        }
                    }
                    lock (_sendQueue)
                    {
                        if (_sendQueue.Count > 0)
                            _sendQueue.Dequeue();
                    }
                } while (packet != null);
                // A freshly packed batch is sent from offset 0.
                _sent = 0;
            }

            if (_writeIndex > 0)
            {
                if (_socket.Connected)
                {
                    Sent();
                }
                else
                {
                    MaybeDisconnect();
                    Debug.WriteLine("Socket not connected");
                }
            }
            else
            {
                // With nothing to send the flag is cleared under the lock, so a concurrent Send
                // starts the next send itself; one that enqueued before the lock is sent here.
                bool more;
                lock (_sendQueue)
                {
                    more = _sendQueue.Count > 0;
                    _sending = more;
                }
                if (more)
                    BeginSend();
            }
        }

        private void Sent()
        {
            Debug.WriteLine("Send: {0} {1}", _sent, _writeIndex);
            // Sends only the part of the batch not yet taken, starting at _sent.
            _sendArgs.SetBuffer(_writeBuffer, _sent, _writeIndex - _sent);
            if (!_socket.SendAsync(_sendArgs))
                AsyncSendDone(_socket, _sendArgs);
        }

        public void Dispose()
        {
            // With _disposing set, AsyncReadDone, BeginReceive and MaybeDisconnect return early,
            // so a connection closed here never raises Disconnect.
            _disposing = true;
            if (_socket != null && _socket.Connected)
            {
                try
                {
                    var watch = Stopwatch.StartNew();
                    _socket.Dispose();
                    watch.Stop();
                    Console.WriteLine("Terminal socket {0}ms", watch.ElapsedMilliseconds);
                }
                catch (Exception e)
                {
                    Debug.WriteLine("[Safe] exception when call socket.Dispose();\r\n" + e);
                }
            }
        }

        /// <summary>
        /// Header waits for 4 length bytes; Body waits for _size bytes of serialized packet.
        /// </summary>
        private enum State
        {
            Header,
            Body
        }
    }
}
