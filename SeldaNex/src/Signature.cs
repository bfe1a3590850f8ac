/*
 * Gives an overload its serializable form: Signature holds the name, an optional description and
 * return value, and the Parameter list that addParameters fills from reflection.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;

namespace SeldaNex
{
    /// <summary>
    /// one parameter of a signature
    /// </summary>
    public class Parameter
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string displayTypeName;

        [XmlAttribute]
        public bool isRef;

        [XmlAttribute]
        public bool isParams;
    }

    /// <summary>
    /// one overload of a constructor, method, property or event
    /// </summary>
    public class Signature
    {
        [XmlAttribute]
        public string name;

        /// <summary>
        /// an event's description
        /// </summary>
        public string Desciption;

        /// <summary>
        /// null for an event
        /// </summary>
        public RetVal Retval;

        /// <summary>
        /// Starts empty rather than null, so a parameterless overload still serializes an empty
        /// list.
        /// </summary>
        public List<Parameter> parameters = new List<Parameter>();

        public Signature()
        {
        }

        public Signature(string name)
        {
            this.name = name;
        }

        /// <summary>
        /// Parameters are appended in the array's order after any already present. Both ref and out
        /// parameters have a by-reference type, so both set isRef. That type's FullName ends in
        /// '&amp;', as in System.Int32&amp;, before FullName2DisplayName sees it.
        /// </summary>
        internal void addParameters(ParameterInfo[] parameterInfos)
        {
            foreach (ParameterInfo parameterInfo in parameterInfos)
            {
                Parameter parameter = new Parameter();
                parameter.name = parameterInfo.Name;
                parameter.displayTypeName = SeldaNex.FullName2DisplayName(parameterInfo.ParameterType.FullName);
                parameter.isRef = parameterInfo.ParameterType.IsByRef;
                parameter.isParams = SeldaNex.IsParams(parameterInfo);
                parameters.Add(parameter);
            }
        }
    }
}
