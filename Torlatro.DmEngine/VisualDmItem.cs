using System;

namespace Torlatro.DmEngine
{
    /// <summary>
    /// A comment as the player shows it. Its time is taken from the comment when it is made, so a later change
    /// of the comment's time does not move it on screen.
    /// </summary>
    public class VisualDmItem
    {
        public VisualDmItem(DmItem item)
        {
            Item = item;
            Time = item.Time;
        }

        public DmItem Item { get; }

        /// <summary>
        /// Seconds from the start of the video.
        /// </summary>
        public float Time { get; }

        public TextMode Mode => Item.Mode;

        public string Message => Item.Message;

        public string UserID => Item.UserID;

        /// <summary>
        /// Set by the filters; an ignored comment is not shown unless ForceDisplay is set.
        /// </summary>
        public bool Ignored { get; set; }

        public bool ForceDisplay { get; set; }

        /// <summary>
        /// Run when the shown comment is clicked.
        /// </summary>
        public Action OnClick { get; set; }

        public bool Hidden => Ignored && !ForceDisplay;

        /// <summary>
        /// The text the plain filter rules are matched against: "TextMode=&lt;mode&gt;", "user:&lt;id&gt;" and the message.
        /// </summary>
        public override string ToString()
        {
            return "TextMode=" + Mode + " user:" + UserID + " " + Message;
        }
    }
}
