using System;
using Torlatro.Acplay.ClientLibrary.Service.Entity;
using Zensatec.Player;

namespace Zensatec.ClientModel
{
    /// <summary>
    /// What is playing now: the file or address, its match, the comments on screen and the kernel.
    /// </summary>
    public interface IContext
    {
        MatchResult CurrentMatch { get; set; }

        MatchType MatchType { get; set; }

        FileInformation CurrentFile { get; set; }

        Uri CurrentUri { get; set; }

        LoadType GetLoadType();

        VisualItemCollection VisualItemCollection { get; }

        IPlayerKernel PlayerKernel { get; set; }

        string AdText { get; set; }
    }
}
