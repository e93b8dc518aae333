using System;

namespace Zero.Bus
{
    public interface IBus
    {
        void Publish(string message, object data = null);
        void PublishMessage(object msg);
        /// <param name="app"> if application = 0, send to current app </param>
        void Send(object msg, int app = 0);
        Action Subcribe<T>(Action<T> handler);
        Action Subcribe(Type type, Action<object> handler);
        Action Subcribe(string message, Action<object> handler);
    }
}
