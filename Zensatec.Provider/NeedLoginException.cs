using System;

namespace Zensatec.Provider
{
    /// <summary>
    /// Thrown when a site refuses a request until the user logs in; SourceProvider names the site
    /// ("bilibili") so that the host opens the right login.
    /// </summary>
    public class NeedLoginException : Exception
    {
        public NeedLoginException(string sourceProvider)
            : base("Login needed: " + sourceProvider)
        {
            SourceProvider = sourceProvider;
        }

        public string SourceProvider { get; private set; }
    }
}
