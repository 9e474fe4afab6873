using System;
using System.IO;

namespace Zensatec.Cache.Accessor
{
    /// <summary>
    /// The accessors keep their records in the Cache folder under the program's folder.
    /// </summary>
    internal static class CacheFolder
    {
        public static readonly string Default = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Cache");
    }
}
