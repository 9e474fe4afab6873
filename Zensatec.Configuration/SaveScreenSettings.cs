using System;
using Torlatro.Configuration;

namespace Zensatec.Configuration
{
    [Serializable]
    public class SaveScreenSettings : ConfigurationBase
    {
        /// <summary>
        /// Relative paths are under the program's folder.
        /// </summary>
        public string DirectoryPath = "Screenshots";
        /// <summary>
        /// PNG, JPEG or BMP.
        /// </summary>
        public string Format = "PNG";
        public bool SaveToClipboard;
    }
}
