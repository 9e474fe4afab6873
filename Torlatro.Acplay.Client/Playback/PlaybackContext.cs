using System;
using System.Runtime.CompilerServices;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Zensatec.ClientModel;
using Torlatro.Injection;
using Zensatec.Player;

namespace Playback {
  
  /// <summary>
  /// Holds the state of the current playback: file, address, match result, overlay items, player
  /// engine and promo text. Setting a normal match also records a watch-history entry.
  /// </summary>
  internal class PlaybackContext : Torlatro.Injection.GeneralInjected, Zensatec.ClientModel.IContext {

    #region Field declaration
    private Torlatro.Acplay.ClientLibrary.Service.Entity.MatchResult currentMatch;
    
    private Zensatec.ClientModel.IUserManager userManager;
    
    private Zensatec.ClientModel.MatchType matchType;
    
    private Zensatec.ClientModel.FileInformation currentFile;
    
    private System.Uri currentUri;
    
    private Zensatec.ClientModel.VisualItemCollection visualItemCollection;
    
    private Zensatec.Player.IPlayerKernel playerKernel;
    
    private string adText;
    #endregion
    
    #region Uninjected methods
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public PlaybackContext() {
      // Starts with an empty overlay collection and file information, so readers see empty objects
      // rather than null until real values are assigned.
      this.VisualItemCollection = new Zensatec.ClientModel.VisualItemCollection();
      this.CurrentFile = new Zensatec.ClientModel.FileInformation();
    }
    #endregion
    
    #region Injected methods
    [Torlatro.Injection.InjectAttribute()]
    public Zensatec.ClientModel.IUserManager UserManager {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.userManager;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.userManager = value;
      }
    }
    #endregion
    
    #region Original methods
    public Torlatro.Acplay.ClientLibrary.Service.Entity.MatchResult CurrentMatch {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.currentMatch;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        // The field is stored before history is recorded, so it holds the new match even if
        // recording the history entry throws.
        this.currentMatch = value;
        // History is recorded only for a non-null normal match. Null, or any other kind of match,
        // just replaces the value.
        if ((((object)(this.currentMatch)) != null) && Torlatro.Acplay.ClientLibrary.Service.Entity.MatchResultExtensions.IsNormalMatch(this.currentMatch)) {
          // UserManager must be injected before a normal match is set. EpisodeId must be a decimal
          // integer string, since int.Parse throws on anything else. Setting the same normal match
          // twice adds two history calls.
          this.UserManager.AddPlayHistory(int.Parse(this.currentMatch.EpisodeId));
        }
      }
    }
    
    public Zensatec.ClientModel.MatchType MatchType {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.matchType;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.matchType = value;
      }
    }
    
    public Zensatec.ClientModel.FileInformation CurrentFile {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.currentFile;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.currentFile = value;
      }
    }
    
    public System.Uri CurrentUri {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.currentUri;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.currentUri = value;
      }
    }
    
    /// <summary>
    /// Decides the load source from CurrentUri alone: null means the current local file, and any
    /// address means a URI load.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
    public Zensatec.ClientModel.LoadType GetLoadType() {
      if ((this.CurrentUri == null)) {
        return Zensatec.ClientModel.LoadType.CurrentLocalFile;
      }
      return Zensatec.ClientModel.LoadType.Uri;
    }
    
    public Zensatec.ClientModel.VisualItemCollection VisualItemCollection {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.visualItemCollection;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.visualItemCollection = value;
      }
    }
    
    public Zensatec.Player.IPlayerKernel PlayerKernel {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.playerKernel;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.playerKernel = value;
      }
    }
    
    public string AdText {
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      get {
        return this.adText;
      }
      [System.Runtime.CompilerServices.MethodImpl(MethodImplOptions.NoInlining)]
      set {
        this.adText = value;
      }
    }
    #endregion
  }
}
