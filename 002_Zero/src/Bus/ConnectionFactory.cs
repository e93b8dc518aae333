/*
 * Opens a TCP socket to an endpoint and later wraps it in a NetworkConnection for
 * ConnectionFactoryBase. BeginConnect blocks the caller until the connect attempt has completed.
 * It reports a failed attempt through ConnectionError. BeginConnectAsync returns at once and
 * reports the result through the onSuccess or onFailed callback. Both methods replace _socket.
 * BuildConnection then hands the socket from the most recent connect call to the kernel, so it
 * follows a successful connect.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Zero.Core.Kernel;

namespace Zero.Bus
{
    internal class ConnectionFactory : ConnectionFactoryBase, IConnectionFactory
    {
        /// <summary>
        /// Signalled in each completion handler's finally block, so the blocking connect is
        /// released whether the attempt succeeded or threw.
        /// </summary>
        private ManualResetEvent _connectedEvent = new ManualResetEvent(false);
        private Socket _socket;

        public ConnectionFactory(EndPoint proxyAddress, IBus bus, IKernel kernel)
            : base(proxyAddress, bus, kernel)
        {
        }

        protected override void BeginConnect(EndPoint endPoint, Action onSuccess)
        {
            _socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            // Clearing the event first makes the WaitOne below wait for this attempt, not for a
            // Set left over from an earlier one.
            _connectedEvent.Reset();
            
            Debug.WriteLine("BeginConnect {0}", endPoint);
            EventHandler<SocketAsyncEventArgs> asyncTask = (obj, e) =>
            {
                try
                {
                    Debug.WriteLine("OnConnected: {0} {1}", endPoint, _status);
                    // A failed connect is a connection error, not a success.
                    if (e.SocketError != SocketError.Success)
                        throw new SocketException((int) e.SocketError);
                    onSuccess();
                }
                catch (SocketException ex)
                {
                    ConnectionError(ex);
                }
                finally
                {
                    _connectedEvent.Set();
                }
            };
            var args = new SocketAsyncEventArgs();
            args.Completed += asyncTask;
            
            args.RemoteEndPoint = endPoint;
            // ConnectAsync returns false when the connect finished synchronously, and then
            // Completed is not raised, so the handler is called directly.
            if (!_socket.ConnectAsync(args))
                asyncTask(_socket, args);
            else
            {
                // Blocks the calling thread until the Completed handler has run and set the event.
                _connectedEvent.WaitOne();
            }
        }


        protected override void BeginConnectAsync(EndPoint endPoint, Action onSuccess, Action onFailed)
        {
            _socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
            // Disables lingering, so closing the socket does not wait for unsent data.
            _socket.LingerState = new LingerOption(false, 0);
            // NoDelay is set to false, which keeps Nagle's coalescing of small writes switched on.
            _socket.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.NoDelay, false);
            

            Debug.WriteLine("BeginConnect {0}", endPoint);
            EventHandler<SocketAsyncEventArgs> asyncTask = (obj, e) =>
            {
                try
                {
                    Debug.WriteLine("OnConnected: {0} {1}",endPoint, _status);
                    if (e.SocketError != SocketError.Success)
                    {
                        Debug.WriteLine("Connect completed!");
                        onFailed();
                    } else
                    {
                        onSuccess();
                    }
                    
                }
                catch (SocketException ex)
                {
                    ConnectionError(ex);
                }
                finally
                {
                    _connectedEvent.Set();
                }          
            };
            
            var args = new SocketAsyncEventArgs();
            args.Completed += asyncTask;
            args.RemoteEndPoint = endPoint;
            // On a synchronous completion the handler gets the real args only if the socket is
            // connected. Otherwise it gets fresh args carrying ConnectionAborted, so onFailed
            // runs.
            if (!_socket.ConnectAsync(args))
            {
                if (_socket.Connected)
                    asyncTask(_socket, args);
                else
                    asyncTask(_socket, new SocketAsyncEventArgs() {SocketError = SocketError.ConnectionAborted});
            }
        }

        /// <summary>
        /// Wraps the socket from the latest connect call in a NetworkConnection created through the
        /// kernel.
        /// </summary>
        protected override NetworkConnection BuildConnection()
        {
            return _kernel.New<NetworkConnection>(new object[]{_socket});
        }
    }
}
