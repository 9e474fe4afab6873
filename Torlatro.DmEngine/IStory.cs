using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Torlatro.DmEngine
{
    /// <summary>
    /// The comment engine: shows the comments it holds on a canvas as the video's clock reaches them.
    /// Times are in seconds. Every member may be called from any thread.
    /// </summary>
    public interface IStory
    {
        void SetCanvas(Canvas canvas);

        /// <summary>
        /// Starts the engine's own clock from CurrentTime.
        /// </summary>
        void Begin();

        void Pause();

        /// <summary>
        /// Drops every comment, held and shown.
        /// </summary>
        void Clean();

        void AddItems(IEnumerable<VisualDmItem> items);

        void RemoveItems(IEnumerable<VisualDmItem> items);

        /// <summary>
        /// Adds one comment and returns what the engine holds for it.
        /// </summary>
        VisualDmItem AddComment(DmItem item);

        void Seek(TimeSpan time);

        void Resize(double width, double height);

        /// <summary>
        /// Reads the comment appearance settings again.
        /// </summary>
        void RefreshTextEffect();

        /// <summary>
        /// The video's time; setting it re-syncs the engine's clock.
        /// </summary>
        float CurrentTime { get; set; }

        /// <summary>
        /// Added to every comment's time.
        /// </summary>
        float ShiftTime { get; set; }
    }
}
