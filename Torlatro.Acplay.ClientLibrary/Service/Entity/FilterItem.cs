using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace Torlatro.Acplay.ClientLibrary.Service.Entity
{
    /// <summary>
    /// A comment filter rule: a text the comment must contain, or a regular expression.
    /// </summary>
    public class FilterItem
    {
        public string FilterString { get; set; }

        public bool IsRegex { get; set; }

        /// <summary>
        /// The compiled FilterString, made by the filter manager; not saved.
        /// </summary>
        [XmlIgnore]
        public Regex RegexObject { get; set; }
    }
}
