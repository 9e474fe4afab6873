/*
 * Base for XML-serialized settings, storing a Version attribute defaulting to 1.
 */
using System;

namespace Torlatro.Configuration
{
    [Serializable]
    public class ConfigurationBase
    {
        [System.Xml.Serialization.XmlAttribute("Version")]
        public int Version = 1;
    }
}
