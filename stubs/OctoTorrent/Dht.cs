// Stand-in for the OctoTorrent BitTorrent library (not served here): the DHT listens on nothing and finds no
// node; the engine keeps the node data it was started with, so that data lasts across runs.
using System.Net;
using OctoTorrent.Dht.Listeners;

namespace OctoTorrent.Dht.Listeners
{
    public class DhtListener
    {
        public DhtListener(IPEndPoint endPoint)
        {
        }

        /// <summary>
        /// Stand-in: opens no socket.
        /// </summary>
        public void Start()
        {
        }
    }
}

namespace OctoTorrent.Dht
{
    public class DhtEngine
    {
        private byte[] m_nodes = new byte[0];

        public DhtEngine(DhtListener listener)
        {
        }

        /// <param name="nodes">Node data saved by an earlier run, or null.</param>
        public void Start(byte[] nodes)
        {
            m_nodes = nodes ?? new byte[0];
        }

        public byte[] SaveNodes()
        {
            return m_nodes;
        }
    }
}
