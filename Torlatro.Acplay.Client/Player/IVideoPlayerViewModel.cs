/*
 * Sets out what a video player view model exposes: ICommand properties for playback, seeking,
 * comments, subtitles, audio tracks and sharing, and settable state such as progress, time texts,
 * volume, MediaStatus and comment filter flags. Changes are announced through PropertyChanged,
 * which uses the standard property-change delegate, and through a separate FilterChanged event.
 */
using System.ComponentModel;
using System.Windows.Input;
using Zensatec.Player;

namespace Torlatro.Acplay.Client.Player
{
  public interface IVideoPlayerViewModel
  {
    #region events
    /// <summary>
    /// This uses the non-generic EventHandler, so it carries no filter data; handlers must read the
    /// IsFilterComment properties themselves.
    /// </summary>
    event System.EventHandler FilterChanged;
    #endregion

    #region properties

    #region commands
    /// <summary>
    /// Every command has a setter as well as a getter, so the contract lets callers assign or
    /// replace commands.
    /// </summary>
    ICommand InitCommand { get; set; }
    ICommand PlayCommand { get; set; }
    ICommand PauseCommand { get; set; }
    ICommand FullScreenCommand { get; set; }
    ICommand RestoreCommand { get; set; }
    ICommand RewindCommand { get; set; }
    ICommand LargeRewindCommand { get; set; }
    ICommand ForwardCommand { get; set; }
    ICommand LargeForwardCommand { get; set; }
    ICommand PlayPreviousItemCommand { get; set; }
    ICommand PlayNextItemCommand { get; set; }
    ICommand SeekCommand { get; set; }
    ICommand SendCommentCommand { get; set; }
    ICommand ResizeCommand { get; set; }
    ICommand RestoreCurrentTimeCommand { get; set; }
    ICommand SeekProgressCommand { get; set; }
    ICommand ChangeAspectRatioCommand { get; set; }
    ICommand ShiftCommentsCommand { get; set; }
    ICommand ShiftSubtitleCommand { get; set; }
    ICommand SetPlaybackRateCommand { get; set; }
    ICommand ShareScreenCommand { get; set; }
    ICommand SwitchSharingCommentCommand { get; set; }
    ICommand SwitchAudioTrackCommand { get; set; }
    ICommand ShowSwitchSubtitleWindowCommand { get; set; }
    #endregion

    double Progress { get; set; }
    string CurrentTimeText { get; set; }
    string TotalTimeText { get; set; }
    string CurrentMatchName { get; set; }
    int Volume { get; set; }
    string VolumeText { get; set; }
    double PreviewBarHeight { get; set; }
    MediaStatus CurrentState { get; set; }
    bool IsSeekMode { get; set; }
    bool IsSending { get; set; }
    bool IsCommentOn { get; set; }
    bool IsFilterCommentTop { get; set; }
    bool IsFilterCommentBottom { get; set; }
    bool IsFilterCommentNormal { get; set; }
    bool IsInFullScreen { get; set; }
    string InputingComment { get; set; }
    bool IsSharingComment { get; set; }
    bool IsAppletExpanding { get; set; }
    bool IsGraphicOptimizeEnabled { get; set; }
    #endregion

    /// <summary>
    /// Dispose is declared here rather than inherited from IDisposable, so a variable of this
    /// interface type cannot go directly into a using statement.
    /// </summary>
    void Dispose();

    event PropertyChangedEventHandler PropertyChanged;
  }
}
