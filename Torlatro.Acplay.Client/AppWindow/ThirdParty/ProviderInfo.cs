/*
 * Pairs a display name with the comment provider it stands for.
 */
using Zensatec.Provider;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    public class ProviderInfo
    {
        public string ProviderName { get; set; }
        public ICommentProvider CommentProvider { get; set; }
    }
}
