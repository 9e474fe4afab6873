// Stand-in for the OctoTorrent BitTorrent library (not served here): .torrent files, done for real.
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using OctoTorrent.BEncoding;

namespace OctoTorrent.Common
{
    /// <summary>
    /// Only DoNotDownload and Normal exist in this stub, while the library's Priority also has
    /// levels between and above them, such as Low and High.
    /// </summary>
    public enum Priority
    {
        DoNotDownload,
        Normal
    }

    public enum TorrentState
    {
        Stopped,
        Paused,
        Downloading,
        Seeding,
        Hashing,
        Stopping,
        Error,
        Metadata
    }

    public class TorrentFile
    {
        internal TorrentFile(string fullPath, long length, long offset)
        {
            // Here FullPath is only the path inside the torrent, while the library's FullPath also
            // holds the folder that the torrent is saved to.
            FullPath = fullPath;
            Length = length;
            Offset = offset;
        }

        /// <summary>
        /// The file's path inside the torrent; a torrent of several files keeps them in a folder named after it.
        /// </summary>
        public string FullPath { get; }

        public long Length { get; }

        public long BytesDownloaded { get; internal set; }

        public Priority Priority { get; set; } = Priority.Normal;

        /// <summary>
        /// Where the file starts in the torrent's data, the files laid end to end.
        /// </summary>
        internal long Offset { get; }
    }

    public class Torrent
    {
        private Torrent()
        {
        }

        public string Name { get; private set; }

        public TorrentFile[] Files { get; private set; }

        public InfoHash InfoHash { get; private set; }

        internal bool IsMultiFile { get; private set; }

        internal int PieceLength { get; private set; }

        internal byte[] PieceHashes { get; private set; }

        internal int PieceCount => PieceHashes.Length / 20;

        internal long Size => Files.Sum(f => f.Length);

        /// <exception cref="FormatException">The file is not a torrent.</exception>
        public static Torrent Load(string path)
        {
            var data = File.ReadAllBytes(path);
            if (data.Length == 0 || data[0] != 'd')
                throw new FormatException("A torrent is a bencoded dictionary");

            // The info hash is taken over the info value's bytes as the file holds them.
            BEncodedDictionary info = null;
            byte[] infoHash = null;
            var position = 1;
            while (position < data.Length && data[position] != 'e')
            {
                var key = BEncodedValue.Decode(data, ref position);
                var start = position;
                var value = BEncodedValue.Decode(data, ref position);
                if (key.Equals((BEncodedString)"info"))
                {
                    info = value as BEncodedDictionary;
                    using (var sha1 = SHA1.Create())
                        infoHash = sha1.ComputeHash(data, start, position - start);
                }
            }
            if (info == null)
                throw new FormatException("The torrent has no info dictionary");

            // Only fields of the info dictionary are kept, and top-level keys such as the announce
            // URLs are decoded and skipped, while the library's Torrent also keeps those.
            var torrent = new Torrent
            {
                Name = Text(info, "name"),
                InfoHash = new InfoHash(infoHash),
                PieceLength = (int)Number(info, "piece length"),
                PieceHashes = ((info.Find("pieces") as BEncodedString) ?? throw Missing("pieces")).Bytes,
                IsMultiFile = info.ContainsKey("files")
            };
            if (torrent.IsMultiFile)
            {
                long offset = 0;
                torrent.Files = ((info.Find("files") as BEncodedList) ?? throw Missing("files")).Select(f =>
                {
                    var file = f as BEncodedDictionary ?? throw Missing("files");
                    var parts = ((file.Find("path") as BEncodedList) ?? throw Missing("path")).Select(p => p.ToString()).ToArray();
                    var torrentFile = new TorrentFile(Path.Combine(parts), Number(file, "length"), offset);
                    offset += torrentFile.Length;
                    return torrentFile;
                }).ToArray();
            }
            else
            {
                torrent.Files = new[] { new TorrentFile(torrent.Name, Number(info, "length"), 0) };
            }
            if (torrent.PieceLength <= 0 || torrent.PieceHashes.Length % 20 != 0
                || torrent.PieceCount != (torrent.Size + torrent.PieceLength - 1) / torrent.PieceLength)
                throw new FormatException("The torrent's pieces do not cover its files");
            return torrent;
        }

        /// <summary>
        /// The SHA-1 that a piece's data must have.
        /// </summary>
        internal byte[] PieceHash(int piece)
        {
            return PieceHashes.Skip(piece * 20).Take(20).ToArray();
        }

        private static string Text(BEncodedDictionary dictionary, string key)
        {
            return ((dictionary.Find(key) as BEncodedString) ?? throw Missing(key)).ToString();
        }

        private static long Number(BEncodedDictionary dictionary, string key)
        {
            return ((dictionary.Find(key) as BEncodedNumber) ?? throw Missing(key)).Number;
        }

        private static FormatException Missing(string key)
        {
            return new FormatException("The torrent has no valid \"" + key + "\"");
        }
    }
}
