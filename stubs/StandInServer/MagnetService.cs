// Part of the stand-in server (see Server.cs): the magnet service that the download centre calls,
// reached as a proxy. It keeps the torrents it is sent and the ones put into the data folder:
//   torrents/<INFO HASH>.torrent      a torrent, named by its info hash (40 upper-case hex digits)
// Upload takes a torrent as Base64 text; Parse answers a magnet link with the torrent of its info hash.
using System;
using System.IO;
using OctoTorrent;
using OctoTorrent.Common;

namespace StandInServer
{
    public sealed class MagnetService : IRouteArea
    {
        private const string HOST = "magnet-service.example";

        private Server m_server;

        public void Register(Server server)
        {
            m_server = server;
            server.Map(HOST, "POST", "/Magnet/Upload", Upload);
            server.Map(HOST, "GET", "/Magnet/Parse", Parse);
        }

        private string TorrentsFolder
        {
            get { return Path.Combine(m_server.DataFolder, "torrents"); }
        }

        private Response Upload(Request request)
        {
            Directory.CreateDirectory(TorrentsFolder);
            var received = Path.Combine(TorrentsFolder, Guid.NewGuid().ToString("N") + ".tmp");
            File.WriteAllBytes(received, Convert.FromBase64String(request.Body));
            try
            {
                var stored = Path.Combine(TorrentsFolder, Torrent.Load(received).InfoHash.ToHex() + ".torrent");
                File.Copy(received, stored, true);
                return Response.Text("OK");
            }
            finally
            {
                File.Delete(received);
            }
        }

        private Response Parse(Request request)
        {
            InfoHash infoHash;
            try
            {
                infoHash = new MagnetLink(request.QueryValue("magnet")).InfoHash;
            }
            catch (FormatException)
            {
                return Response.Status(400, "not a magnet link");
            }
            var torrent = Path.Combine(TorrentsFolder, infoHash.ToHex() + ".torrent");
            return File.Exists(torrent)
                ? Response.Bytes(File.ReadAllBytes(torrent), "application/x-bittorrent")
                : Response.Status(404, "no torrent for " + infoHash.ToHex());
        }
    }
}
