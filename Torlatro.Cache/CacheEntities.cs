/*
 * Wraps a list of entities so XML serialization writes one Cache root holding Item elements.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Torlatro.Cache
{
    [Serializable]
    [XmlRoot("Cache")]
    public class CacheEntities<T> where T : CacheEntity, new()
    {
        [XmlElement("Item")] public List<T> Entities = new List<T>();
    }
}
