/*
 * Turns a local XML comment file, rooted at packet with chat children, into danmaku items, and is
 * exposed to the host as an ICommentProvider through MEF. CheckUrl decides which inputs the
 * provider takes. GetComments reads the file and passes its text to ParseInputString, which
 * deserializes it into Packet and Chat and maps each chat to a DmItem.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Torlatro.DmEngine;

namespace Zensatec.Provider.NicoProvider
{
    [Export(typeof(ICommentProvider))]
    public class NicoProvider : ICommentProvider
    {
        public int Version { get { return 20150514; } }
        public string GetHash(string url)
        {
            return "n-" + url.GetHashCode();
        }

        public bool CheckUrl(string url)
        {
            // The cheap string tests run first, so File.Exists and the full read in IsNicoXml
            // happen only for non-http paths ending in .xml.
            return !url.StartsWith("http") &&
                    url.EndsWith(".xml", StringComparison.OrdinalIgnoreCase) &&
                    File.Exists(url) &&
                    IsNicoXml(url);
        }

        private static bool IsNicoXml(string filePath)
        {
            // This is a substring test on the whole file, so a file passes without being checked
            // as well-formed XML.
            return File.ReadAllText(filePath).Contains("<packet>");
        }

        public string DisplayName { get { return "NicoNico"; } }
        public IHttpClientFactory HttpClientFactory { get; set; }
        public Dictionary<string, string> Configuration { get; set; }
        /// <summary>
        /// The site is not searched: the task fails, and the host's search skips it.
        /// </summary>
        public async Task<SearchResult[]> Search(SearchConditions condition)
        {
            throw new NotImplementedException();
        }

        public Task<SearchResult[]> GetSubResults(SearchResult collectionResult)
        {
            throw new NotImplementedException();
        }

        public Task<List<DmItem>> GetComments(string searchResultUrl)
        {
            return ParseInputString(File.ReadAllText(searchResultUrl));
        }

        public async Task<List<DmItem>> ParseInputString(string input)
        {
            input = this.ReplaceLowOrderAsciiCharacters(input);
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(Packet));
            Packet packet;
            // With DTDs ignored and no resolver, parsing does not fetch external entities.
            var settings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null };
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(input)))
            using (var reader = System.Xml.XmlReader.Create(stream, settings))
                packet = (Packet)serializer.Deserialize(reader);
            // ChatList is null when the packet holds no chat elements, hence the empty fallback.
            // Blank messages are dropped. vpos is divided by 100, so a vpos of 1250 becomes a Time
            // of 12.5.
            var danmaku = from c in packet.ChatList ?? new Chat[0]
                          where !string.IsNullOrWhiteSpace(c.Message)
                          select new DmItem
            {
                Time = c.vpos / 100f,
                UserID = "[Nico]" + c.user_id,
                Provider = "Nico",
                Message = c.Message,
            };
            return danmaku.ToList();

        }


    }

    [System.Xml.Serialization.XmlRoot("packet")]
    public class Packet
    {
        /// <summary>
        /// Chat elements sit directly under packet, with no wrapping element around the array.
        /// </summary>
        [System.Xml.Serialization.XmlElement("chat")]
        public Chat[] ChatList;
    }

    public class Chat
    {
        [System.Xml.Serialization.XmlAttribute]
        public long vpos;

        [System.Xml.Serialization.XmlAttribute]
        public string user_id;

        /// <summary>
        /// The chat element's text content becomes Message.
        /// </summary>
        [System.Xml.Serialization.XmlText]
        public string Message;
    }

}
