/*
 * Routes bus traffic through two handler tables: one keyed by message name for Publish, one keyed
 * by exact runtime type for PublishMessage. Subcribe adds to either table and returns an action
 * that removes the handler again. Both publish methods copy the handler list under the lock and
 * then call the handlers outside it. A handler can therefore subscribe or unsubscribe during
 * dispatch without breaking the loop. Send forwards to whichever connection was last published as
 * "system.connection".
 */
using System;
using System.Collections.Generic;
using Zero.Core;
using Zero.Core.Kernel;
using Zero.Core.Serialization;

namespace Zero.Bus
{
    class Bus : IBus
    {
        IConnection _connection;
        int _application;

        /// <summary>
        /// Name-keyed handlers, called synchronously on the publishing thread.
        /// </summary>
        readonly Dictionary<string, List<Action<object>>> _rawHandlers
                 = new Dictionary<string, List<Action<object>>> ();

		/// <summary>
		/// Type-keyed handlers. A message is matched only by its exact GetType(), so handlers for a
		/// base type or interface are not called.
		/// </summary>
		readonly Dictionary<Type, List<Action<object>>> _handlers = new Dictionary<Type, List<Action<object>>>();
        readonly object _syncRoot = new object ();

        public Bus ()
        {
			// Keeps the latest connection that ConnectionFactoryBase publishes on connect, so Send
			// always goes through the newest link.
			Subcribe("system.connection", c => {
				_connection = (IConnection)c;
			});
		}

        public void Publish (string message, object data)
        {
            List<Action<object>> handlers;
            lock (_syncRoot) {
                if (!_rawHandlers.TryGetValue (message, out handlers)) {
                    return;
                }
                // The copy lets handlers unsubscribe, which needs the same lock, while the loop
                // below runs.
                handlers = new List<Action<object>> (handlers);
            }

            foreach (var handler in handlers) {
                handler (data);
            }
        }

		public void PublishMessage(object msg)
		{
			List<Action<object>> handlers;
			lock (_syncRoot)
			{
				if (!_handlers.TryGetValue(msg.GetType(), out handlers))
				{
					return;
				}
				handlers = new List<Action<object>>(handlers);
			}
			// Handlers run inside Platform.Run. Each one is wrapped so that an exception is logged
			// and the remaining handlers still run.
			Zero.Games.Engine.Platform.Run(() =>
			{
				foreach (var handler in handlers)
				{
					try
					{
						handler(msg);
					}
					catch (Exception e)
					{
						Console.WriteLine(e);
					}
				}
			});
		}

        public void Send (object msg, int app = 0)
        {
			// Before any connection is published, the message is only logged and then dropped.
			if(_connection!=null)
            	_connection.Send (msg, app);
			else
				System.Diagnostics.Debug.WriteLine("Send {0} when _connection is null".FormatWith(msg));
        }

		public Action Subcribe<T> (Action<T> handler)
		{
			Action<object> a = arg => handler((T)arg);
			return Subcribe(typeof(T), a);
		}

		public Action Subcribe (Type type, Action<object> action)
		{
			lock (_syncRoot) {
				var l = _handlers.GetOrAdd(type, s => new List<Action<object>>());
				l.Add(action);
				// The returned action removes only this delegate, and it takes the lock so it can
				// run at any time.
				return () => {
					lock (_syncRoot) {
						l.Remove(action);	
					}
				};					
			}
		}

        public Action Subcribe (string message, Action<object> handler)
        {
            lock (_syncRoot) {
                var handlers = _rawHandlers.GetOrAdd (message, s => new List<Action<object>> ());
                handlers.Add (handler);

                return () => {
                    lock (_syncRoot) {
                        handlers.Remove (handler);
                    }
                };
            }
        }
    }

}
