/*
 * Gives a property sheet its serializable shape. BrowsableProperty copies one PropertyDescriptor's
 * names and description, an id made from the name's hash, and optionally an instance's value as
 * text. Category groups such properties under a name and a position idx. Public fields and
 * parameterless constructors let XmlSerializer write them into a reply.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SeldaNex
{
    /// <summary>
    /// one property of a property sheet
    /// </summary>
    public class BrowsableProperty
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string displayName;

        [XmlAttribute]
        public string description;

        [XmlAttribute]
        public int id;

        /// <summary>
        /// the instance's current value as text, null without an instance
        /// </summary>
        [XmlAttribute]
        public string value;

        public BrowsableProperty()
        {
        }

        public BrowsableProperty(PropertyDescriptor prop, object instance)
        {
            name = prop.Name;
            displayName = prop.DisplayName;
            description = prop.Description;
            // The id depends only on the name's hash, so different names can land on the same id;
            // the tests expect fixDoubleIds to separate such duplicates afterwards.
            id = SeldaNex.GetPropertyId(name.GetHashCode());
            // Without an instance, value stays null, and XmlSerializer then writes no value
            // attribute.
            if (instance != null)
                value = prop.Converter.ConvertToString(prop.GetValue(instance));
        }
    }

    /// <summary>
    /// a category of a property sheet and its properties
    /// </summary>
    public class Category
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public int idx;

        public List<BrowsableProperty> properties = new List<BrowsableProperty>();

        public Category()
        {
        }

        public Category(string name)
        {
            this.name = name;
        }

        public void Add(BrowsableProperty browsableProperty)
        {
            properties.Add(browsableProperty);
        }

        public void SortProperties()
        {
            properties.Sort(SeldaNex.CompareByName);
        }
    }
}
