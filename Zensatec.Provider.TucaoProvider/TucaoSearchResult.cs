/*
 * Gives the XML shape of the search API response, which Serializer reads: root "info", one
 * "result" element, and repeated "data" hits mapped to fields.
 */
using System.Xml.Serialization;

namespace Zensatec.Provider.TucaoProvider
{
    [System.Serializable]
    [XmlRoot("info")]
    public class TucaoSearchResponse
    {
        [XmlElement("total_count")]
        public int TotalCount;
        [XmlElement("result")]
        public TucaoSearchResult Result;
    }

    [System.Serializable]
    public class TucaoSearchResult
    {
        [XmlElement("data")]
        public TucaoSearchData[] DataCollection;
    }

    [System.Serializable]
    public class TucaoSearchData
    {
        [XmlElement("hid")]
        public string HId;
        [XmlElement("typeid")]
        public string TypeId;
        /// <summary>
        /// The "mukio" element is read as the hit's comment count.
        /// </summary>
        [XmlElement("mukio")]
        public int CommentCount;
        [XmlElement("title")]
        public string Title;
        [XmlElement("description")]
        public string Description;
        [XmlElement("thumb")]
        public string ImageUrl;
        /// <summary>
        /// A part count above 1 makes Search mark the hit as a collection.
        /// </summary>
        [XmlElement("part")]
        public int PartCount;
    }
}
