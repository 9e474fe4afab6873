// Stand-in for the OctoTorrent BitTorrent library (not served here). The client engine opens no socket and talks
// to no tracker or peer: a registered torrent only moves through its states. The hash check of the data on disk
// and fast-resume data are done for real.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using OctoTorrent.BEncoding;
using OctoTorrent.Client.Encryption;
using OctoTorrent.Common;
using OctoTorrent.Dht;

namespace OctoTorrent.Client.Encryption
{
    public enum EncryptionTypes
    {
        All
    }
}

namespace OctoTorrent.Client
{
    public class EngineSettings
    {
        /// <summary>
        /// Stand-in: the engine listens on no port, and each torrent is given its own save path.
        /// </summary>
        public EngineSettings(string defaultSavePath, int listenPort)
        {
        }

        public bool PreferEncryption { get; set; }

        public EncryptionTypes AllowedEncryption { get; set; }
    }

    public class TorrentSettings
    {
        /// <summary>
        /// Stand-in: the limits are on peers, and there are none.
        /// </summary>
        public TorrentSettings(int uploadSlots, int maxConnections)
        {
        }
    }

    public class ClientEngine : IDisposable
    {
        private readonly List<TorrentManager> m_torrents = new List<TorrentManager>();

        public ClientEngine(EngineSettings settings)
        {
        }

        public DhtEngine DhtEngine { get; private set; }

        /// <summary>
        /// A copy of the registered torrents, safe to walk while torrents are unregistered.
        /// </summary>
        public IList<TorrentManager> Torrents
        {
            get { lock (m_torrents) return m_torrents.ToList(); }
        }

        /// <summary>
        /// Stand-in: listens on nothing.
        /// </summary>
        public void ChangeListenEndpoint(IPEndPoint endPoint)
        {
        }

        public void RegisterDht(DhtEngine engine)
        {
            DhtEngine = engine;
        }

        public void Register(TorrentManager manager)
        {
            lock (m_torrents)
            {
                m_torrents.Add(manager);
                manager.Engine = this;
            }
        }

        public void Unregister(TorrentManager manager)
        {
            lock (m_torrents)
            {
                m_torrents.Remove(manager);
                manager.Engine = null;
            }
        }

        public void Dispose()
        {
            // Nothing to release: the stand-in holds no socket.
        }
    }

    /// <summary>
    /// Transfer figures: with no peers, nothing moves.
    /// </summary>
    public class ConnectionMonitor
    {
        public int DownloadSpeed => 0;

        public int UploadSpeed => 0;

        public long DataBytesUploaded => 0;
    }

    public class TorrentStateChangedEventArgs : EventArgs
    {
        internal TorrentStateChangedEventArgs(TorrentState oldState, TorrentState newState)
        {
            OldState = oldState;
            NewState = newState;
        }

        public TorrentState OldState { get; }

        public TorrentState NewState { get; }
    }

    /// <summary>
    /// Which pieces of a torrent were found complete, so that the next run need not hash its data again.
    /// </summary>
    public class FastResume
    {
        private static readonly BEncodedString InfoHashKey = "infohash";
        private static readonly BEncodedString BitfieldKey = "bitfield";

        private readonly BEncodedDictionary m_data;

        public FastResume(BEncodedDictionary data)
        {
            m_data = data;
        }

        internal FastResume(InfoHash infoHash, bool[] pieces)
        {
            var bitfield = new byte[(pieces.Length + 7) / 8];
            for (var i = 0; i < pieces.Length; i++)
            {
                if (pieces[i])
                    bitfield[i / 8] |= (byte)(0x80 >> (i % 8));
            }
            m_data = new BEncodedDictionary();
            m_data.Add(InfoHashKey, new BEncodedString(infoHash.Hash));
            m_data.Add(BitfieldKey, new BEncodedString(bitfield));
        }

        public BEncodedDictionary Encode()
        {
            return m_data;
        }

        /// <summary>
        /// The complete pieces of the torrent, or null when the data is for another torrent or of another size.
        /// </summary>
        internal bool[] PiecesOf(Torrent torrent)
        {
            var hash = m_data.Find(InfoHashKey) as BEncodedString;
            var bitfield = m_data.Find(BitfieldKey) as BEncodedString;
            if (hash == null || bitfield == null || !hash.Equals(new BEncodedString(torrent.InfoHash.Hash))
                || bitfield.Bytes.Length != (torrent.PieceCount + 7) / 8)
                return null;
            return Enumerable.Range(0, torrent.PieceCount).Select(i => (bitfield.Bytes[i / 8] & (0x80 >> (i % 8))) != 0).ToArray();
        }
    }

    public class TorrentManager : IDisposable
    {
        private readonly object m_lock = new object();

        private readonly string m_savePath;

        private bool[] m_pieces;

        public TorrentManager(Torrent torrent, string savePath, TorrentSettings settings)
        {
            Torrent = torrent;
            m_savePath = savePath;
        }

        public event EventHandler<TorrentStateChangedEventArgs> TorrentStateChanged;

        public Torrent Torrent { get; }

        public ClientEngine Engine { get; internal set; }

        public ConnectionMonitor Monitor { get; } = new ConnectionMonitor();

        public TorrentState State { get; private set; }

        public DateTime StartTime { get; private set; }

        /// <summary>
        /// Percentage of the pieces found complete.
        /// </summary>
        public double Progress
        {
            get
            {
                var pieces = m_pieces;
                return pieces == null || pieces.Length == 0 ? 0 : pieces.Count(p => p) * 100.0 / pieces.Length;
            }
        }

        /// <summary>
        /// From Stopped: Hashing (checking the data on disk unless fast-resume data was loaded), then Seeding when
        /// every wanted file is complete, else Downloading. From Paused: straight back to one of those two.
        /// </summary>
        public void Start()
        {
            lock (m_lock)
            {
                if (State == TorrentState.Stopped)
                {
                    StartTime = DateTime.Now;
                    SetState(TorrentState.Hashing);
                    if (m_pieces == null)
                        SetPieces(HashCheck());
                }
                else if (State != TorrentState.Paused)
                {
                    return;
                }
                var complete = Torrent.Files.All(f => f.Priority == Priority.DoNotDownload || f.BytesDownloaded == f.Length);
                SetState(complete ? TorrentState.Seeding : TorrentState.Downloading);
            }
        }

        public void Pause()
        {
            lock (m_lock)
            {
                if (State == TorrentState.Downloading || State == TorrentState.Seeding)
                    SetState(TorrentState.Paused);
            }
        }

        /// <summary>
        /// Always ends in Stopped.
        /// </summary>
        public void Stop()
        {
            lock (m_lock)
            {
                if (State == TorrentState.Stopped)
                    return;
                SetState(TorrentState.Stopping);
                SetState(TorrentState.Stopped);
            }
        }

        /// <summary>
        /// Takes the complete pieces from the data, which is passed over when it belongs to another torrent.
        /// </summary>
        public void LoadFastResume(FastResume data)
        {
            lock (m_lock)
            {
                var pieces = data.PiecesOf(Torrent);
                if (pieces != null)
                    SetPieces(pieces);
            }
        }

        /// <exception cref="InvalidOperationException">The data has not been hash checked.</exception>
        public FastResume SaveFastResume()
        {
            var pieces = m_pieces;
            if (pieces == null)
                throw new InvalidOperationException("The torrent has not been hash checked");
            return new FastResume(Torrent.InfoHash, pieces);
        }

        public void Dispose()
        {
            // Nothing to release: the stand-in holds no file open.
        }

        private void SetState(TorrentState newState)
        {
            var oldState = State;
            State = newState;
            TorrentStateChanged?.Invoke(this, new TorrentStateChangedEventArgs(oldState, newState));
        }

        private void SetPieces(bool[] pieces)
        {
            m_pieces = pieces;
            long pieceLength = Torrent.PieceLength;
            foreach (var file in Torrent.Files)
            {
                long bytes = 0;
                for (var piece = file.Offset / pieceLength; piece < pieces.Length && piece * pieceLength < file.Offset + file.Length; piece++)
                {
                    if (pieces[piece])
                        bytes += Math.Min(file.Offset + file.Length, (piece + 1) * pieceLength) - Math.Max(file.Offset, piece * pieceLength);
                }
                file.BytesDownloaded = bytes;
            }
        }

        private bool[] HashCheck()
        {
            var pieces = new bool[Torrent.PieceCount];
            var buffer = new byte[Torrent.PieceLength];
            using (var sha1 = SHA1.Create())
            {
                for (var piece = 0; piece < pieces.Length; piece++)
                {
                    var offset = (long)piece * Torrent.PieceLength;
                    var length = (int)Math.Min(Torrent.PieceLength, Torrent.Size - offset);
                    pieces[piece] = Read(offset, buffer, length)
                        && sha1.ComputeHash(buffer, 0, length).SequenceEqual(Torrent.PieceHash(piece));
                }
            }
            return pieces;
        }

        /// <summary>
        /// Reads the torrent's data from its files on disk; false when a file is missing or too short.
        /// </summary>
        private bool Read(long offset, byte[] buffer, int length)
        {
            var done = 0;
            foreach (var file in Torrent.Files.Where(f => f.Length > 0 && f.Offset + f.Length > offset && f.Offset < offset + length))
            {
                var path = Torrent.IsMultiFile ? Path.Combine(m_savePath, Torrent.Name, file.FullPath) : Path.Combine(m_savePath, file.FullPath);
                if (!File.Exists(path))
                    return false;
                using (var stream = File.OpenRead(path))
                {
                    stream.Position = offset + done - file.Offset;
                    var end = (int)Math.Min(length, file.Offset + file.Length - offset);
                    while (done < end)
                    {
                        var read = stream.Read(buffer, done, end - done);
                        if (read == 0)
                            return false;
                        done += read;
                    }
                }
            }
            return done == length;
        }
    }
}
