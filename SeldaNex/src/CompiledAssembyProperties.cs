/*
 * Plain data record for XmlSerializer: an assembly string plus a list of integer references.
 */
using System.Collections.Generic;

using System.Windows.Forms;
using System.Xml.Serialization;

namespace SeldaNex
{
    [XmlInclude(typeof(BrowsableProperty))]
    public class CompiledAssembyProperties
    {
        public string assembly;
        /// <summary>
        /// Starts empty rather than null, so callers can add entries directly.
        /// </summary>
        public List<int> referencedAssemblies = new List<int>();
    }
}
