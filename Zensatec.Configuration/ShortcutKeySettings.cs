using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    /// <summary>
    /// Seek steps of the player's keys, in milliseconds.
    /// </summary>
    [Serializable]
    public class ShortcutKeySettings : ConfigurationBase
    {
        public int ForwardMilliseconds = 1000;
        public int LargeForwardMilliseconds = 10000;
        public int RewindMilliseconds = 1000;
        public int LargeRewindMilliseconds = 10000;
    }
}
