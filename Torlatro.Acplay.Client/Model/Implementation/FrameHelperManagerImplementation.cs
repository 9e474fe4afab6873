/*
 * Holds assignable callbacks and state for IFrameHelperManager: key and file-load handlers, a
 * loading flag, a home element, and file-name predicates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Zensatec.ClientModel;

namespace Torlatro.Acplay.Client.Model.Implementation
{
    class FrameHelperManagerImplementation : IFrameHelperManager
    {
        public Action<object, KeyEventArgs> HostKeyDown { get; set; }
        public Action<string> LoadFile { get; set; }
        public bool IsLoadingFile { get; set; }
        public FrameworkElement HomeFrame { get; set; }

        /// <summary>
        /// These predicates are null until assigned, so invoking one before it is set throws.
        /// </summary>
        public Func<String, bool> IsMediaFileSupported { get; set; }
        public Func<String, bool> IsCommentFileSupported { get; set; }
        public Func<String, bool> IsSubtitleFileSupported { get; set; }
    }
}
