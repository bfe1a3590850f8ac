using System;
using System.IO;
using System.Xml.Serialization;

namespace SeldaNex
{
    internal static class XMLUtils
    {
        /// <summary>
        /// Writes the reply with its data as an element named dataName of type dataType. With no
        /// type the reply is written as it is.
        /// </summary>
        internal static string SerializeReply(Reply reply, Type dataType, string dataName)
        {
            XmlSerializer serializer;
            if (dataType == null)
                serializer = new XmlSerializer(typeof(Reply));
            else
            {
                XmlAttributes attributes = new XmlAttributes();
                attributes.XmlElements.Add(new XmlElementAttribute(dataName, dataType));
                XmlAttributeOverrides overrides = new XmlAttributeOverrides();
                overrides.Add(typeof(Reply), "data", attributes);
                serializer = new XmlSerializer(typeof(Reply), overrides);
            }

            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, reply);
            return writer.ToString();
        }

        internal static object Deserialze(string xml, Type type)
        {
            return new XmlSerializer(type).Deserialize(new StringReader(xml));
        }
    }
}
