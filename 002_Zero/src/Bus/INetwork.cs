/*
 * IConnection sends messages tagged with an application number and raises Disconnect when the link
 * drops. IConnectionFactory sets up, connects for an application, stops and reports a
 * ConnectionStatus.
 */
using System;
using Zero.Core;
using Zero.Core.Serialization;

namespace Zero.Bus
{
    public interface IConnection : IDisposable
    {
        /// <summary>
        /// In NetworkConnection an application of 0 or less falls back to the connection's own
        /// Application property.
        /// </summary>
        void Send(object message, int application = 0);
        int Application { get; set; }
        /// <summary>
        /// Kết nối đã mất
        /// </summary>
        event Action<IConnection> Disconnect;
    }

    public interface IConnectionFactory : IDisposable
    {
        void Setup();
        void Stop();
        void Connect(int application);
        ConnectionStatus Status { get; }
    }
}
