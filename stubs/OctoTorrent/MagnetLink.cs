// Stand-in for the OctoTorrent BitTorrent library (not served here): info hashes and magnet links, done for real.
using System;
using System.Linq;

namespace OctoTorrent
{
    /// <summary>
    /// The 20-byte SHA-1 of a torrent's bencoded info dictionary.
    /// </summary>
    public class InfoHash
    {
        internal InfoHash(byte[] hash)
        {
            if (hash.Length != 20)
                throw new FormatException("An info hash is 20 bytes long");
            Hash = hash;
        }

        internal byte[] Hash { get; }

        /// <summary>
        /// 40 upper-case hex digits.
        /// </summary>
        public string ToHex()
        {
            return BitConverter.ToString(Hash).Replace("-", "");
        }

        public override string ToString()
        {
            return ToHex();
        }
    }

    public class MagnetLink
    {
        private const string Prefix = "urn:btih:";
        private const string Base32 = "ABCDEFGHIJKLMNOPQRSTUVWXYZ234567";

        /// <summary>
        /// Reads the info hash of a "magnet:?xt=urn:btih:..." link, as 40 hex digits or 32 base32 characters.
        /// </summary>
        /// <exception cref="FormatException">The text is no such link.</exception>
        public MagnetLink(string url)
        {
            if (url == null || !url.StartsWith("magnet:?", StringComparison.OrdinalIgnoreCase))
                throw new FormatException("Not a magnet link");
            // Only the first btih exact topic is read, and parameters such as dn and tr are
            // skipped, while the library's MagnetLink also reads the name and tracker URLs from
            // them.
            var topic = url.Substring(8).Split('&')
                .Select(p => Uri.UnescapeDataString(p))
                .FirstOrDefault(p => p.StartsWith("xt=" + Prefix, StringComparison.OrdinalIgnoreCase));
            if (topic == null)
                throw new FormatException("The magnet link has no BitTorrent info hash");
            var hash = topic.Substring(3 + Prefix.Length);
            InfoHash = new InfoHash(hash.Length == 40 ? FromHex(hash) : hash.Length == 32 ? FromBase32(hash) : new byte[0]);
        }

        public InfoHash InfoHash { get; }

        private static byte[] FromHex(string hex)
        {
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                var high = Uri.IsHexDigit(hex[2 * i]) ? Uri.FromHex(hex[2 * i]) : throw new FormatException("Not a hex digit");
                var low = Uri.IsHexDigit(hex[2 * i + 1]) ? Uri.FromHex(hex[2 * i + 1]) : throw new FormatException("Not a hex digit");
                bytes[i] = (byte)(high * 16 + low);
            }
            return bytes;
        }

        private static byte[] FromBase32(string text)
        {
            var bytes = new byte[text.Length * 5 / 8];
            var buffer = 0;
            var bits = 0;
            var index = 0;
            foreach (var c in text.ToUpperInvariant())
            {
                var value = Base32.IndexOf(c);
                if (value < 0)
                    throw new FormatException("Not a base32 character");
                buffer = ((buffer << 5) | value) & 0xFFF;
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    bytes[index++] = (byte)(buffer >> bits);
                }
            }
            return bytes;
        }
    }
}
