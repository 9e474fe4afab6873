/*
 * Holds the shared state of the current playback, from the match result and loaded file to the
 * player kernel and ad text. Most members are plain stored properties. The constructor starts with
 * an empty visual item collection and file information. Setting the current match also records
 * play history through the injected user manager, so that manager must be injected before a normal
 * match is assigned.
 */
using System;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Zensatec.Player;

namespace Torlatro.Acplay.Client.Model.Implementation {
  
  internal class PlaybackContext : GeneralInjected, IContext {

    private MatchResult currentMatch;
    
    private IUserManager userManager;
    
    private MatchType matchType;
    
    private FileInformation currentFile;
    
    private Uri currentUri;
    
    private VisualItemCollection visualItemCollection;
    
    private IPlayerKernel playerKernel;
    
    private string adText;
    
    public PlaybackContext() {
      this.VisualItemCollection = new VisualItemCollection();
      this.CurrentFile = new FileInformation();
    }
    
    [Inject]
    public IUserManager UserManager {
      get {
        return this.userManager;
      }
      set {
        this.userManager = value;
      }
    }
    
    public MatchResult CurrentMatch {
      get {
        return this.currentMatch;
      }
      set {
        this.currentMatch = value;
        // Null or non-normal matches are stored without any history. EpisodeId must parse as an
        // int, otherwise int.Parse throws after the field has already been set.
        if (this.currentMatch != null && this.currentMatch.IsNormalMatch()) {
          this.UserManager.AddPlayHistory(int.Parse(this.currentMatch.EpisodeId));
        }
      }
    }
    
    public MatchType MatchType {
      get {
        return this.matchType;
      }
      set {
        this.matchType = value;
      }
    }
    
    public FileInformation CurrentFile {
      get {
        return this.currentFile;
      }
      set {
        this.currentFile = value;
      }
    }
    
    public Uri CurrentUri {
      get {
        return this.currentUri;
      }
      set {
        this.currentUri = value;
      }
    }
    
    public LoadType GetLoadType() {
      // Without a URI, playback loads the current local file; any URI selects Uri loading, even
      // when a file is also set.
      if (this.CurrentUri == null) {
        return LoadType.CurrentLocalFile;
      }
      return LoadType.Uri;
    }
    
    public VisualItemCollection VisualItemCollection {
      get {
        return this.visualItemCollection;
      }
      set {
        this.visualItemCollection = value;
      }
    }
    
    public IPlayerKernel PlayerKernel {
      get {
        return this.playerKernel;
      }
      set {
        this.playerKernel = value;
      }
    }
    
    public string AdText {
      get {
        return this.adText;
      }
      set {
        this.adText = value;
      }
    }
  }
}
