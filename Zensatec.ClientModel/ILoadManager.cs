/*
 * Loads a media file, reporting text and progress through the two callbacks. Also preloads
 * comments for a MatchContext and loads comment and subtitle files.
 */
using System;
using System.Threading.Tasks;

namespace Zensatec.ClientModel
{
    public interface ILoadManager
    {
        Task LoadMediaFile(string filePath, Action<string> changeTextAction, Action<int> changeProgressAction);

        Task PreloadComments(string filePath, MatchContext context);

        Task LoadCommentFile(string filePath);

        Task LoadSubtitleFile(string filePath);
    }
}
