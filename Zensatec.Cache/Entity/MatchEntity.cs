using System;
using Torlatro.Cache;

namespace Zensatec.Cache.Entity
{
    /// <summary>
    /// The episode a video file was matched to, kept under the file's name.
    /// </summary>
    [Serializable]
    public class MatchEntity : CacheEntity
    {
        public string FileHash;
        public string FileName;
        /// <summary>
        /// The episode id; 0 marks a file known to have no match.
        /// </summary>
        public int EID;
        public string ATitle;
        public string ETitle;
        public float Shift;
        public int Type;

        public bool IsEmptyMatch()
        {
            return EID == 0;
        }

        public void MarkAsEmptyMatch()
        {
            EID = 0;
        }
    }
}
