// Stand-in for the servers the program talks to, which can't be reached here: the online comment
// service (reached straight, through the EndPoint setting) and the third-party sites and download
// hosts (reached as an HTTP proxy, through the program's proxy setting). A small HTTP/1.1 server on
// 127.0.0.1 that answers from a data folder and from what it is sent. Each area of routes is a class
// of its own file that implements IRouteArea; the server finds them all when it starts.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StandInServer
{
    /// <summary>
    /// One area of routes (the online service, the sites, ...), made once per server.
    /// </summary>
    public interface IRouteArea
    {
        void Register(Server server);
    }

    public sealed class Server : IDisposable
    {
        private readonly List<Route> m_routes = new List<Route>();
        private TcpListener m_listener;

        public Server(string dataFolder)
        {
            DataFolder = dataFolder;
            foreach (var type in typeof(Server).Assembly.GetTypes()
                .Where(t => typeof(IRouteArea).IsAssignableFrom(t) && !t.IsAbstract && !t.IsInterface))
            {
                ((IRouteArea)Activator.CreateInstance(type)).Register(this);
            }
        }

        public string DataFolder { get; private set; }

        public int Port { get; private set; }

        /// <summary>
        /// The address of the online service, e.g. http://127.0.0.1:8080/ (the EndPoint setting).
        /// </summary>
        public string EndPoint
        {
            get { return "http://127.0.0.1:" + Port + "/"; }
        }

        /// <summary>
        /// Adds a route. host is the site's host name for requests that come as a proxy, or null for
        /// the online service; method is "GET", "POST", ... or null for any; pattern is a regular
        /// expression that must match the whole path (without the query).
        /// </summary>
        public void Map(string host, string method, string pattern, Func<Request, Response> handler)
        {
            lock (m_routes)
            {
                m_routes.Add(new Route
                {
                    Host = host,
                    Method = method,
                    Pattern = new Regex("^" + pattern + "$", RegexOptions.IgnoreCase),
                    Handler = handler
                });
            }
        }

        /// <summary>
        /// Starts listening on 127.0.0.1; port 0 takes a free port (see Port).
        /// </summary>
        public void Start(int port = 0)
        {
            m_listener = new TcpListener(IPAddress.Loopback, port);
            m_listener.Start();
            Port = ((IPEndPoint)m_listener.LocalEndpoint).Port;
            Task.Run(AcceptLoop);
        }

        public void Dispose()
        {
            if (m_listener != null)
            {
                m_listener.Stop();
            }
        }

        private async Task AcceptLoop()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await m_listener.AcceptTcpClientAsync();
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (SocketException)
                {
                    return;
                }
                var ignored = Task.Run(() => Serve(client));
            }
        }

        private void Serve(TcpClient client)
        {
            using (client)
            using (var stream = client.GetStream())
            {
                try
                {
                    var request = Request.Read(stream);
                    if (request != null)
                    {
                        Dispatch(request).Write(stream);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private Response Dispatch(Request request)
        {
            List<Route> routes;
            lock (m_routes)
            {
                routes = m_routes.ToList();
            }
            foreach (var route in routes)
            {
                if (!string.Equals(route.Host, request.Host, StringComparison.OrdinalIgnoreCase)
                    || (route.Method != null && route.Method != request.Method))
                {
                    continue;
                }
                var match = route.Pattern.Match(request.Path);
                if (!match.Success)
                {
                    continue;
                }
                request.Match = match;
                try
                {
                    return route.Handler(request);
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(request.Method + " " + request.Host + request.Path + ": " + ex);
                    return Response.Status(500, ex.Message);
                }
            }
            return Response.Status(404, "No route for " + request.Method + " " + request.Host + request.Path);
        }

        private sealed class Route
        {
            public string Host;
            public string Method;
            public Regex Pattern;
            public Func<Request, Response> Handler;
        }
    }
}
