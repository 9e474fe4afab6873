using System.Collections.Generic;
using System.Net.Http;
using System.ComponentModel.Composition;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torlatro.DmEngine;

namespace Zensatec.Provider.AcfunProvider
{
    /// <summary>
    /// Shape of one episode entry in a paged listing; property names stay lower-case so
    /// Newtonsoft.Json binds them to the JSON keys without attributes.
    /// </summary>
    public class BangumiListItem
    {
        public int id { get; set; }
        public string title { get; set; }
        public int bangumiId { get; set; }
        public string danmakuId { get; set; }
        public string sourceType { get; set; }
        public string sourceId { get; set; }
        public string sourceTypeBackup { get; set; }
        public string sourceIdBackup { get; set;}
        public int sort { get; set; }
        public int sortLogic { get; set; }
        public string urlWeb { get; set; }
        public string urlMobile { get; set; }
        public int startTime { get; set; }
        public string url { get; set; }
        public int time { get; set; }
    }

    public class BangumiPageData
    {
        public int pageNo { get; set; }
        public int totalPage { get; set; }
        public int pageSize { get; set; }
        public int totalCount { get; set; }
        public List<BangumiListItem> list { get; set; }
    }

    /// <summary>
    /// Top-level envelope; check success or status before reading data, which may be null.
    /// </summary>
    public class AcfunBangumiPage
    {
        public int status { get; set; }
        public string msg { get; set; }
        public BangumiPageData data { get; set; }
        public bool success { get; set; }
    }

    public class AcfunCommentItem
    {
        /// <summary>
        /// Members named by one letter are left as they stand.
        /// </summary>
        public string c { get; set; }
        public string m { get; set; }
        /// <summary>
        /// Typed object so any JSON score form deserializes without failing; callers must inspect
        /// its runtime type before use.
        /// </summary>
        public object score { get; set; }
    }
}
