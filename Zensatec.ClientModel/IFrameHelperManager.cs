using System;
using System.Windows;
using System.Windows.Input;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// Hooks that the pages hand to each other: other code assigns, clears and invokes them.
    /// </summary>
    public interface IFrameHelperManager
    {
        Action<object, KeyEventArgs> HostKeyDown { get; set; }

        Action<string> LoadFile { get; set; }

        bool IsLoadingFile { get; set; }

        FrameworkElement HomeFrame { get; set; }

        Func<string, bool> IsMediaFileSupported { get; set; }

        Func<string, bool> IsCommentFileSupported { get; set; }

        Func<string, bool> IsSubtitleFileSupported { get; set; }
    }
}
