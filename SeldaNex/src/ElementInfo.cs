using System;
using System.Reflection;
using System.Xml.Serialization;

namespace SeldaNex
{
    /// <summary>
    /// The values of System.Reflection.MemberTypes, which TypeProperties casts to this, and a bit
    /// of its own for a namespace. The host's filter and element type numbers are these.
    /// </summary>
    [Flags]
    public enum ElementTypes
    {
        Constructor = 1,
        Event = 2,
        Field = 4,
        Method = 8,
        Property = 16,
        TypeInfo = 32,
        NestedType = 128,
        Namespace = 256
    }

    /// <summary>
    /// one entry of a completion list
    /// </summary>
    public class ElementInfo
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public ElementTypes elementType;

        public ElementInfo()
        {
        }

        public ElementInfo(string name, ElementTypes elementType)
        {
            this.name = name;
            this.elementType = elementType;
        }

        public ElementInfo(MemberInfo memberInfo)
            : this(memberInfo.Name, (ElementTypes)memberInfo.MemberType)
        {
        }
    }

    /// <summary>
    /// The detail of a type, namespace or member: typeName is the reflection full name of the
    /// type it gives, so that the host can ask about that type next.
    /// </summary>
    public class ElementDetailedInfo
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public ElementTypes elementType;

        [XmlAttribute]
        public string typeName;

        [XmlAttribute]
        public bool isStatic;

        [XmlAttribute]
        public bool hasIndexer;

        public ElementDetailedInfo()
        {
        }

        public ElementDetailedInfo(string name, ElementTypes elementType, string typeName)
        {
            this.name = name;
            this.elementType = elementType;
            this.typeName = typeName;
        }

        public ElementDetailedInfo(MemberInfo memberInfo)
            : this(memberInfo.Name, (ElementTypes)memberInfo.MemberType, null)
        {
            Type type;
            if (memberInfo is Type)
                type = (Type)memberInfo;
            else if (memberInfo is FieldInfo)
                type = ((FieldInfo)memberInfo).FieldType;
            else if (memberInfo is PropertyInfo)
                type = ((PropertyInfo)memberInfo).PropertyType;
            else if (memberInfo is MethodInfo)
                type = ((MethodInfo)memberInfo).ReturnType;
            else if (memberInfo is EventInfo)
                type = ((EventInfo)memberInfo).EventHandlerType;
            else
                type = memberInfo.ReflectedType;    //a constructor builds its type

            typeName = type.FullName;
            isStatic = SeldaNex.isMemeberStatic(memberInfo);
            hasIndexer = SeldaNex.HasIndexer(type);
        }
    }

    /// <summary>
    /// the identity of a loaded assembly
    /// </summary>
    public class AssemblyBasicProperties
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string version;

        public AssemblyBasicProperties()
        {
        }

        public AssemblyBasicProperties(AssemblyName assemblyName)
        {
            name = assemblyName.Name;
            version = assemblyName.Version.ToString();
        }
    }
}
