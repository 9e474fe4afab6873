using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// The last file matched and its match, so the next file of the same series can take the same anime.
    /// </summary>
    public class MatchContext
    {
        public string FileName { get; private set; }

        public MatchResult MatchResult { get; private set; }

        public bool IsEmpty()
        {
            return string.IsNullOrEmpty(FileName) || MatchResult == null;
        }

        public void Clear()
        {
            FileName = null;
            MatchResult = null;
        }

        public void Update(string fileName, MatchResult matchResult)
        {
            FileName = fileName;
            MatchResult = matchResult;
        }
    }
}
