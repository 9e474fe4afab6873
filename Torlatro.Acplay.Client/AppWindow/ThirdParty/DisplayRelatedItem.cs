/*
 * Extends RelatedItem with a display title, set from a search title or URL.
 */
using Torlatro.Acplay.ClientLibrary.Service.Entity;

namespace Torlatro.Acplay.Client.AppWindow.ThirdParty
{
    public class DisplayRelatedItem : RelatedItem
    {
        public string Title { get; set; }
    }
}
