/*
 * Opens the client's link in two phases: Setup connects to the entry proxy address, ConnectSuccess
 * sends a ProxyRequest there, and OnProxyResponse stores the per-game proxies and switches to the
 * one whose GameId matches the wanted application. Bus messages drive the flow: Welcome or
 * Welcome2 mark the link Running, and "system.application" picks a game. A subclass supplies
 * BuildConnection and BeginConnectAsync. _status, _application and _futureApplication are shared
 * by every path, and -1 marks no application. Once Welcome2 has supplied a proxy-local endpoint, a
 * lost or failed link first retries the last endpoint up to RetryTimes times.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Zero.Core.Kernel;

namespace Zero.Bus
{
    public enum ConnectionStatus
    {
        Disconnect,
        Connecting,
        Connected,
        Running,
        Error,
        Reconnect
    }
    internal abstract class ConnectionFactoryBase
    {
        protected const int ConnectTimeout = 10;
        /// <summary>
        /// MaybeReconnect stops retrying once _reconnect reaches this value, and ConnectSuccess
        /// resets the count to zero.
        /// </summary>
        private const int RetryTimes = 15; // thời gian retry (cộng dồn)

        private EndPoint _proxyAddress;
        private readonly IBus _bus;
        protected IKernel _kernel;
        private List<GameProxyDetail> _proxies;
        protected ConnectionStatus _status;
        private EndPoint _currentEndPoint;
        /// <summary>
        /// Set once proxies arrive. While it is false, ConnectSuccess treats the link as the entry
        /// connection and sends a ProxyRequest on it.
        /// </summary>
        private bool _connectToGameServer;
        private int _application;
        /// <summary>
        /// An application asked for before the proxy list is known. OnProxyResponse connects to it
        /// when it differs from _application.
        /// </summary>
        private int _futureApplication;
        protected IConnection _connection;
        /// <summary>
        /// Filled from Welcome2. Only while it is non-null does MaybeReconnect retry, and a
        /// successful retry sends it back in ClientReconnect.
        /// </summary>
        private IPEndPoint _proxyLocalEndPoint;
        private int _reconnect = 0;
        private Action _reconnectAct = null;
        protected ConnectionFactoryBase(EndPoint proxyAddress, IBus bus, IKernel kernel)
        {
            _proxyAddress = proxyAddress;
            _bus = bus;
            _kernel = kernel;
            _bus.Subcribe<ProxyResponse>(OnProxyResponse);
            _bus.Subcribe<Welcome2>(OnWelcome);
            _bus.Subcribe<Welcome>(OnWelcome);
            _bus.Subcribe<ReconnectResponse>(OnReconnectResponse);
            _bus.Subcribe("system.application", OnApplicationChange);
        }

        private void OnReconnectResponse(ReconnectResponse obj)
        {
            Debug.WriteLine("ReconnectResponse {0}", obj.Error);
            if (obj.Error < 0)
            {
                // A negative error means the reconnect was refused. Both ids are cleared so any
                // later request counts as new. This relies on _connection built by an earlier
                // ConnectSuccess.
                _application = -1;
                _futureApplication = -1;
                _bus.Publish("system.connection.disconnect", _connection.Application);
                Stop();
            }
        }

        public ConnectionStatus Status { get { return _status; } }
        private void OnApplicationChange(object obj)
        {
            // The "system.application" payload must be a boxed int, or the cast throws.
            var n = (int) obj;
            Connect(n);
        }

        private void OnWelcome(Welcome m)
        {
            _status = ConnectionStatus.Running;
        }

        private void OnWelcome(Welcome2 m)
        {
            Debug.WriteLine("Welcome received, connection ready!");
            _status = ConnectionStatus.Running;
            if (!string.IsNullOrEmpty(m.Address))
            {
                // The address goes through IPAddress.Parse. An empty address keeps the endpoint
                // from an earlier Welcome2.
                _proxyLocalEndPoint = new IPEndPoint(IPAddress.Parse(m.Address), m.Port);
            }
            if (_reconnectAct != null)
            {
                _reconnectAct();
                _reconnectAct = null;
            }
        }

        public void Dispose()
        {
            Stop();
        }

        public void Setup()
        {
            Console.WriteLine("Try to setup connection to: " + _proxyAddress);
            // Resets to 0, the entry connection. A _futureApplication other than 0 then makes
            // OnProxyResponse move on to that game.
            _application = 0;
            Connect(_proxyAddress);
        }

        protected bool MaybeReconnect()
        {
            // Only the first attempt of a series shows the loading screen and publishes
            // "system.connection.reconnect"; later attempts just count. For example, after 15
            // failed tries _reconnect is 15, false is returned, and the caller falls through to
            // its disconnect or error handling.
            if (_proxyLocalEndPoint != null && _reconnect < RetryTimes)
            {
                if (_reconnect == 0)
                {
                    Zero.Games.Engine.Platform.LoadEnd();
                    Zero.Games.Engine.Platform.LoadBegin("Đang kết nối tới máy chủ, vui lòng chờ ...", ConnectTimeout * 1000, Zero.Games.Engine.Platform.LoadEnd);
                    _bus.Publish("system.connection.reconnect");
                }
                _reconnect++;            
                Debug.WriteLine("reconnect :" + _reconnect);
                _status = ConnectionStatus.Reconnect;
                Zero.Games.Engine.Platform.RunByWorker(() =>
                { 
                  // Retries the endpoint last passed to ConnectAsync, which is the game proxy once
                  // one was chosen.
                  Connect(_currentEndPoint);
                }, 2000);
                
                return true;
            }
            return false;
        }

        protected void ConnectionError(Exception e)
        {
            _status = ConnectionStatus.Error;
            Console.WriteLine("Exception while connect to :app{1} - {0}", _currentEndPoint, _application);
            Console.WriteLine(e.Message);
            Console.WriteLine(e.Source);
            Console.WriteLine(e.StackTrace);
            _bus.Publish("system.connection.error", e);
        }
        
        

        private void OnProxyResponse(ProxyResponse m)
        {
            // Closes the entry connection before the switch, because ConnectAsync refuses to start
            // while the status is Connected.
            Stop();
            _proxies = m.ProxyDetails;
            _connectToGameServer = true;
            foreach (var item in _proxies)
            {
                Console.WriteLine("Game {0} address {1}:{2}", item.GameId, item.IpAddress, item.Port);
            }
            Debug.WriteLine("Proxies received, use 'system.application' to continue!");
            // nếu đã có dự định login game
            if (_futureApplication != _application)
            {
                Console.WriteLine("Begin connect to application: " + _futureApplication);
                // The wanted id is copied before both ids are cleared. Connect(int) then sets
                // _application from it, because the proxy list is now present.
                var future = _futureApplication;
                _futureApplication = -1;
                _application = -1;
                Connect(future);
            }
        }

        public void Stop()
        {
            // Only a Connected or Running link holds a connection to dispose. From Connecting,
            // Reconnect or Error the status is simply marked Disconnect.
            if (_status == ConnectionStatus.Connected || _status == ConnectionStatus.Running)
            {
                Debug.WriteLine("Stop connection!");
                _connection.Dispose();
            }
            _status = ConnectionStatus.Disconnect;
        }

        protected abstract NetworkConnection BuildConnection();
        protected abstract void BeginConnect(EndPoint endPoint, Action onSuccessCallback);
        protected abstract void BeginConnectAsync(EndPoint endPoint, Action onSuccessCallback, Action onFailed);

        private void ConnectToProxy(GameProxyDetail proxy)
        {
            // On IPv4 the proxy's own IP is used. Otherwise the entry address is reused with the
            // proxy's port, and the proxy's IP string is ignored.
            if (_proxyAddress.AddressFamily == AddressFamily.InterNetwork)
            {
                Debug.WriteLine("connect use ipv4");
                Connect(new IPEndPoint(IPAddress.Parse(proxy.IpAddress), proxy.Port));
            }
            else
            {
                Debug.WriteLine("ipv6 network");
                var address = (IPEndPoint) _proxyAddress;
                Connect(new IPEndPoint(address.Address, proxy.Port));
            }
        }

        public void Connect(int application)
        {
            // With proxies known, this connects to the first entry whose GameId matches. If none
            // matches, only _application changes. Without proxies, it restarts Setup unless a
            // connect is already under way, then records the wish for OnProxyResponse.
            if (_proxies != null)
            {
                _application = application;
                foreach (var item in _proxies)
                {
                    if (item.GameId == application)
                    {
                        Debug.WriteLine("Proxy address: " + item.IpAddress + ":" + item.Port);
                        Stop();
                        ConnectToProxy(item);
                        break;
                    }
                }
            } else
            {
                if (_status != ConnectionStatus.Connecting)
                {
                    Stop();
                    Setup();
                }
                _futureApplication = application;
            }
        }

        public void ConnectIfChanged(int application)
        {
            // Nothing happens when the application is already current or already pending.
            if (_application == application || application == _futureApplication)
                return;
            _futureApplication = application;
            Debug.WriteLine("Begin connect to application:" + application);
            if (_proxies == null)
            {
                Console.WriteLine("Waitting for response from server (or timeout)");
                Console.WriteLine("Status: " + _status);
                Zero.Games.Engine.Platform.LoadBegin("Connecting", ConnectTimeout * 1000, Zero.Games.Engine.Platform.LoadEnd);
                // Without proxies, only the Error status restarts Setup. While Connecting, the
                // pending id is picked up when the proxy list arrives.
                if (_status == ConnectionStatus.Connecting)
                {
                    Console.WriteLine("wait for connecting");
                    // chờ cho đến khi connect tới proxy
                }
                else if (_status == ConnectionStatus.Error)
                {
                    Setup();
                    Console.WriteLine("Connection error, I'm trying to reconnect");
                }
                Zero.Games.Engine.Platform.LoadEnd();
            }
            else
            {
                _application = _futureApplication;
                foreach (var item in _proxies)
                {
                    if (item.GameId == application)
                    {
                        Debug.WriteLine("Proxy address: " + item.IpAddress + ":" + item.Port);
                        Stop();
                        ConnectToProxy(item);
                        break;
                    }
                }
            }
        }

        protected void OnDisconnected(IConnection c)
        {
            if (MaybeReconnect()) return;
            
            // Disconnects from a connection tagged with another application are ignored, so a
            // replaced link does not clear the current state.
            if (c.Application == _application)
            {
                _application = -1;
                _futureApplication = -1;
                _bus.Publish("system.connection.disconnect", c.Application);
                Stop();
            }
        }

        protected void ConnectSuccess()
        {
            _status = ConnectionStatus.Connected;
            _connection = BuildConnection();
            _connection.Disconnect += OnDisconnected;
            _connection.Application = _application;
            // Published before ClientReconnect is sent, because Bus.Send uses the connection from
            // this message.
            _bus.Publish("system.connection", _connection);
            if (_reconnect > 0 && _proxyLocalEndPoint != null)
            {
                Debug.WriteLine("Reconnect success");
                Zero.Games.Engine.Platform.LoadEnd();
                _bus.Publish("system.connection.reconnect.success");
                _bus.Send(new ClientReconnect
                {
                    Address = _proxyLocalEndPoint.Address.ToString(),
                    Port = _proxyLocalEndPoint.Port
                });
            }
            _reconnect = 0;
            if (!_connectToGameServer)
            {
                // Only the entry connection asks for the proxy list. Game proxy links skip this
                // step.
                _bus.Send(new ProxyRequest());
            }
        }
        protected virtual void Connect(EndPoint endPoint)
        {
            ConnectAsync(endPoint);
        }
        
        protected virtual void ConnectAsync(EndPoint endPoint)
        {
            // Callers run Stop first. Otherwise a second connect attempt made while Connected is
            // dropped here.
            if (_status == ConnectionStatus.Connected)
            {
                Console.WriteLine("Already connected!");
                return;
            }

            // Recorded so that MaybeReconnect can retry the same endpoint.
            _currentEndPoint = endPoint;
            _status = ConnectionStatus.Connecting;
            BeginConnectAsync(endPoint, () =>
            {
                ConnectSuccess();
            }, () =>
            {
                // On failure a retry takes precedence. Without one, both ids are cleared and the
                // timeout goes out as "system.connection.error".
                if (MaybeReconnect()) return;
                _status = ConnectionStatus.Disconnect;
                _application = -1;
                _futureApplication = -1;
                ConnectionError(new TimeoutException("Timed out when connect to " + endPoint));
            });
        }
    }
}
