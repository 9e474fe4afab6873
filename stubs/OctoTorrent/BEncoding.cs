// Stand-in for the OctoTorrent BitTorrent library (not served here): bencoding, done for real.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace OctoTorrent.BEncoding
{
    public abstract class BEncodedValue
    {
        /// <summary>
        /// Malformed data raises FormatException in this stub, whereas the library raises its own
        /// BEncodingException.
        /// </summary>
        public static BEncodedValue Decode(byte[] data)
        {
            var position = 0;
            var value = Decode(data, ref position);
            if (position != data.Length)
                throw new FormatException("Data follows the bencoded value");
            return value;
        }

        internal static BEncodedValue Decode(byte[] data, ref int position)
        {
            switch (Peek(data, position))
            {
                case 'i':
                    position++;
                    return new BEncodedNumber(long.Parse(ReadUntil(data, ref position, 'e'), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture));
                case 'l':
                    position++;
                    var list = new BEncodedList();
                    while (Peek(data, position) != 'e')
                        list.Add(Decode(data, ref position));
                    position++;
                    return list;
                case 'd':
                    position++;
                    var dictionary = new BEncodedDictionary();
                    while (Peek(data, position) != 'e')
                    {
                        var key = Decode(data, ref position) as BEncodedString;
                        if (key == null)
                            throw new FormatException("A dictionary key is not a string");
                        dictionary.Add(key, Decode(data, ref position));
                    }
                    position++;
                    return dictionary;
                default:
                    var length = int.Parse(ReadUntil(data, ref position, ':'), NumberStyles.None, CultureInfo.InvariantCulture);
                    if (length > data.Length - position)
                        throw new FormatException("A string runs past the end of the data");
                    var bytes = new byte[length];
                    Buffer.BlockCopy(data, position, bytes, 0, length);
                    position += length;
                    return new BEncodedString(bytes);
            }
        }

        public byte[] Encode()
        {
            using (var stream = new MemoryStream())
            {
                Encode(stream);
                return stream.ToArray();
            }
        }

        internal abstract void Encode(Stream stream);

        internal static void Write(Stream stream, string text)
        {
            var bytes = Encoding.ASCII.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }

        private static char Peek(byte[] data, int position)
        {
            if (position >= data.Length)
                throw new FormatException("The bencoded data ends too early");
            return (char)data[position];
        }

        private static string ReadUntil(byte[] data, ref int position, char end)
        {
            var start = position;
            while (Peek(data, position) != end)
                position++;
            return Encoding.ASCII.GetString(data, start, position++ - start);
        }
    }

    public class BEncodedString : BEncodedValue, IComparable<BEncodedString>
    {
        /// <summary>
        /// Internal in this stub, whereas the library offers this byte-array constructor publicly.
        /// </summary>
        internal BEncodedString(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public static implicit operator BEncodedString(string text)
        {
            return new BEncodedString(Encoding.UTF8.GetBytes(text));
        }

        internal override void Encode(Stream stream)
        {
            Write(stream, Bytes.Length.ToString(CultureInfo.InvariantCulture) + ":");
            stream.Write(Bytes, 0, Bytes.Length);
        }

        /// <summary>
        /// Raw byte order, the order of a dictionary's keys.
        /// </summary>
        public int CompareTo(BEncodedString other)
        {
            for (var i = 0; i < Math.Min(Bytes.Length, other.Bytes.Length); i++)
            {
                if (Bytes[i] != other.Bytes[i])
                    return Bytes[i].CompareTo(other.Bytes[i]);
            }
            return Bytes.Length.CompareTo(other.Bytes.Length);
        }

        public override bool Equals(object obj)
        {
            return obj is BEncodedString other && CompareTo(other) == 0;
        }

        public override int GetHashCode()
        {
            var hash = Bytes.Length;
            foreach (var b in Bytes)
                hash = hash * 31 + b;
            return hash;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(Bytes);
        }
    }

    /// <summary>
    /// Internal in this stub, whereas the library's BEncodedNumber is public.
    /// </summary>
    internal class BEncodedNumber : BEncodedValue
    {
        public BEncodedNumber(long number)
        {
            Number = number;
        }

        public long Number { get; }

        internal override void Encode(Stream stream)
        {
            Write(stream, "i" + Number.ToString(CultureInfo.InvariantCulture) + "e");
        }
    }

    /// <summary>
    /// Internal in this stub, whereas the library's BEncodedList is public and works as a full
    /// list.
    /// </summary>
    internal class BEncodedList : BEncodedValue, IEnumerable<BEncodedValue>
    {
        private readonly List<BEncodedValue> m_items = new List<BEncodedValue>();

        public void Add(BEncodedValue value)
        {
            m_items.Add(value);
        }

        internal override void Encode(Stream stream)
        {
            Write(stream, "l");
            foreach (var item in m_items)
                item.Encode(stream);
            Write(stream, "e");
        }

        public IEnumerator<BEncodedValue> GetEnumerator()
        {
            return m_items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class BEncodedDictionary : BEncodedValue
    {
        private readonly SortedDictionary<BEncodedString, BEncodedValue> m_items = new SortedDictionary<BEncodedString, BEncodedValue>();

        /// <summary>
        /// Read-only in this stub, whereas the library's dictionary is a full IDictionary whose
        /// indexer can also set a value.
        /// </summary>
        public BEncodedValue this[BEncodedString key]
        {
            get { return m_items[key]; }
        }

        public bool ContainsKey(BEncodedString key)
        {
            return m_items.ContainsKey(key);
        }

        public void Add(BEncodedString key, BEncodedValue value)
        {
            m_items.Add(key, value);
        }

        public bool Remove(BEncodedString key)
        {
            return m_items.Remove(key);
        }

        /// <summary>
        /// The value under the key, or null when there is none.
        /// </summary>
        internal BEncodedValue Find(BEncodedString key)
        {
            m_items.TryGetValue(key, out var value);
            return value;
        }

        internal override void Encode(Stream stream)
        {
            Write(stream, "d");
            foreach (var item in m_items)
            {
                item.Key.Encode(stream);
                item.Value.Encode(stream);
            }
            Write(stream, "e");
        }
    }
}
