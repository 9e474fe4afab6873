using System;
using System.Collections.Generic;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// One comment of an episode.
    /// </summary>
    [Serializable]
    public class CommentEntity
    {
        public long CID;
        public int Color;
        public string Message;
        public int Mode;
        public int Pool;
        public double Time;
        public int Timestamp;
        public string UserID;
    }

    /// <summary>
    /// All the comments of one episode, kept in one file under the episode id.
    /// </summary>
    [Serializable]
    public class EpisodeCommentsEntity : CacheEntity
    {
        public List<CommentEntity> Comments = new List<CommentEntity>();
    }
}
