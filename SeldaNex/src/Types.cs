using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml.Serialization;

namespace SeldaNex
{
    /// <summary>
    /// The data field is typed as Object, so the serializer can only write a runtime type it knows
    /// about through an XmlInclude or an extra type given to the serializer. Otherwise
    /// serialization fails.
    /// </summary>
    [XmlInclude(typeof(Reply))]

    /// <summary>
    /// a replay sent to the console 
    /// </summary>
    public class Reply
    {
        /// <summary>
        /// an optional object to bring back
        /// </summary>
        public Object data;

        /// <summary>
        /// the specific result
        /// </summary>
        public Result result = new Result();
    }

    /// <summary>
    /// The name, version and path fields are attributes, so each one must stay a simple string. A
    /// null one is left out of the XML.
    /// </summary>
    [XmlInclude(typeof(AssemblyDetails))]

    /// <summary>
    /// describe an assembly in details
    /// </summary>
    public class AssemblyDetails : IComparable<AssemblyDetails>
    {
        /// <summary>
        /// name of assembly
        /// </summary>
        [XmlAttribute]
        public string name;

        /// <summary>
        /// version of assembly
        /// </summary>
        [XmlAttribute]
        public string version;

        /// <summary>
        /// location of the assembly
        /// </summary>
        [XmlAttribute]
        public string path;

        /// <summary>
        /// compare two assembly descriptions
        /// </summary>
        /// <param name="other">the other object to compare to</param>
        /// <returns>1 if grater, -1 if less, 0 if equal</returns>
        public int CompareTo(AssemblyDetails other)
        {
            // Orders by name alone, so two entries with the same name but different version or
            // path compare as equal. A null name on this side throws, and a null other also throws
            // when it's dereferenced.
            return name.CompareTo(other.name);
        }
    }

    /// <summary>
    /// Every public field here goes out as an element. The default constructor is needed for
    /// deserialization.
    /// </summary>
    [XmlInclude(typeof(AssemblyProperties))]

    /// <summary>
    /// describe the properties of an assembly
    /// </summary>
    public class AssemblyProperties
    {
        /// <summary>
        /// the culture of the assembly
        /// </summary>
        public string culture;

        /// <summary>
        /// some describing things
        /// </summary>
        public string description;

        /// <summary>
        /// identity the assembly
        /// </summary>
        public string identity;

        /// <summary>
        /// the location
        /// </summary>
        public string path;

        /// <summary>
        /// the runtime version
        /// </summary>
        public string runtimeVersion;

        /// <summary>
        /// if it has a strong name
        /// </summary>
        public bool strongName;

        /// <summary>
        /// the version
        /// </summary>
        public string version;
    }

    /// <summary>
    /// XmlSerializer needs this parameterless constructor. The Type-based constructor alone would
    /// not be enough to deserialize.
    /// </summary>
    [XmlInclude(typeof(RetVal))]

    /// <summary>
    /// return value
    /// </summary>
    public class RetVal
    {
        /// <summary>
        /// full name of the return type
        /// </summary>
        [XmlAttribute]
        public string displayTypeName;

        /// <summary>
        /// a default c'tor
        /// </summary>
        public RetVal()
        {

        }

        /// <summary>
        /// c'tor for a known type of return
        /// </summary>
        /// <param name="retType">the type object to get the name from</param>
        public RetVal(Type retType)
        {
            // Converts the reflected full name into the display form the console shows. A null
            // retType throws here, and a generic parameter's FullName can be null, so that case
            // goes through the conversion as null.
            displayTypeName = SeldaNex.FullName2DisplayName(retType.FullName);
        }
    }

    /// <summary>
    /// A list that is null is left out of the XML, and after deserialization an empty list can come
    /// back as either empty or null.
    /// </summary>
    [XmlInclude(typeof(BrowsableData))]
    /// <summary>
    /// information to represent a browsable object
    /// </summary>
    public class BrowsableData
    {
        /// <summary>
        /// categories information
        /// </summary>
        public List<Category> CategoriesList;

        /// <summary>
        /// properties information
        /// </summary>
        public List<BrowsableProperty> BrowsablePropertiesList;
    }

    /// <summary>
    /// representes a matched constructor or method with arguments
    /// </summary>
    public class ParametersSiganture
    {
        /// <summary>
        /// an ordered list of magic types descriptions corresponding to core types, most nested first
        /// </summary>
        public List<MagicTypeDesciption> list;
    }

}
