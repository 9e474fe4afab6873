/*
 * Base for cached types; the Key, written as an XML attribute, is what stores match and query on.
 */
using System;
using System.Xml.Serialization;

namespace Torlatro.Cache
{
    [Serializable]
    public class CacheEntity
    {
        [XmlAttribute("Key")] public string Key;
    }
}
