/*
 * Carries a list of file paths or URLs and is routed under the "Load" identifier to whichever
 * handler EventHub holds for it.
 */
namespace Torlatro.EventService.Event
{
    public class LoadEvent : EventBase
    {
        public string[] FilesOrUrl { get; set; }

        public LoadEvent(params string[] filesOrUrl)
        {
            FilesOrUrl = filesOrUrl;
        }

        // ID
        public override string Identify
        {
            get
            {
                return "Load";
            }
        }
    }
}
