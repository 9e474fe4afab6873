/*
 * Input handed to ICommentProvider.Search; it holds only a keyword.
 */
namespace Zensatec.Provider
{
    public class SearchConditions
    {
        public string Keyword { get; set; }
    }
}
