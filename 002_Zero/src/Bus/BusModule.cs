/*
 * Registers the bus services with the container: one shared bus, a new network connection per
 * request, one shared serializer, and a connection factory tied to the given endpoint.
 */
using System.Net;
using System.Net.Sockets;
using Zero.Core.Kernel;
using Zero.Core.Serialization;

namespace Zero.Bus
{
    public class BusModule : AbstractModule
    {
        readonly IPEndPoint _endPoint;

        public BusModule (IPEndPoint endPoint)
        {
            _endPoint = endPoint;
        }

        override protected void Configure ()
        {
            Bind<IBus, Bus> ().InSingletonScope ();
            Bind<IConnection, NetworkConnection> ().InTransistentScope ();
            Bind<CompactSerializer, CompactSerializer> ().InSingletonScope ();

            // The provider below captures this local, so the kernel creates the factory on the
            // first request and every later request reuses it.
            IConnectionFactory factory = null;

            Bind<IConnectionFactory> ().ToProvider (() => factory ??
                            (factory = Container.Get<IKernel> ().New<ConnectionFactory> (_endPoint)));
        }
    }
}
