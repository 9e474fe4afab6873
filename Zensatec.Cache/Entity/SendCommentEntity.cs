using System;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// A comment waiting to be sent, kept under its CID until the service takes it.
    /// </summary>
    [Serializable]
    public class SendCommentEntity : CacheEntity
    {
        public int CID;
        public string FileName;
        public int Color;
        public string Message;
        public int Mode;
        public int Pool;
        public double Time;
        public string UserID;
    }
}
