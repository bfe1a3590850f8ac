/*
 * Tests signature listing, type assignability and overload selection in the SeldaNex service,
 * mostly against the FixA fixture. Signatures flattens the GetSignature reply into one comparable
 * string. Magic turns a short type spelling into a MagicTypeDesciption, Xml serializes it, and
 * Arguments wraps several of them in a ParametersSiganture. That XML is what IsAssignableFrom and
 * GetTypeDescription take as arguments. Selected reduces an overload choice to the chosen
 * typeName, or to the reply's code when the lookup does not succeed.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using SeldaNex;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class SignatureTests
    {
        /// <summary>
        /// Each overload becomes "Retval name(type name [ref] [params], ...)" followed by any
        /// Desciption text, and overloads are joined by " | ". For example, Swap gives "System.Void
        /// Swap(System.Int32 a ref)".
        /// </summary>
        static string Signatures(SeldaNex.SeldaNex service, string name, ElementTypes elementType)
        {
            XElement signatures = Data(service.GetSignature("Shop.Cart", name, (int)elementType, false, true));
            return string.Join(" | ", signatures.Elements().Select(s =>
                (string)s.Element("Retval")?.Attribute("displayTypeName") + " " + s.Attribute("name").Value + "(" +
                string.Join(", ", s.Element("parameters").Elements().Select(p => p.Attribute("displayTypeName").Value + " " +
                    p.Attribute("name").Value + (p.Attribute("isRef").Value == "true" ? " ref" : "") +
                    (p.Attribute("isParams").Value == "true" ? " params" : ""))) + ")" + s.Element("Desciption")?.Value));
        }

        [Fact]
        public void GetSignatureOfEachMemberKind()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            Assert.Equal("System.Int32 Add(System.Int32 a) | System.Double Add(System.Double a)", Signatures(service, "Add", ElementTypes.Method));
            Assert.Equal("System.Int32 Sum(System.String s, System.Int32[] rest params)", Signatures(service, "Sum", ElementTypes.Method));
            Assert.Equal("System.Void Swap(System.Int32 a ref)", Signatures(service, "Swap", ElementTypes.Method));
            // Constructors are looked up with an empty member name, and each is reported with the
            // declaring type as its Retval.
            Assert.Equal("Shop.Cart .ctor() | Shop.Cart .ctor(System.String name)", Signatures(service, "", ElementTypes.Constructor));
            Assert.Equal("System.String Item(System.Int32 i)", Signatures(service, "Item", ElementTypes.Property));
            // The event has no Retval element, so the line starts with a space, and its Desciption
            // text follows the closing parenthesis with no separator.
            Assert.Equal(" Changed(System.Object sender, System.EventArgs e)raised on change", Signatures(service, "Changed", ElementTypes.Event));
        }

        /// <summary>
        /// "Alpha", "System.String" (a .NET type) or "vector of Numeric" as the host describes it.
        /// </summary>
        static MagicTypeDesciption Magic(string type)
        {
            MagicTypeDesciption magic = new MagicTypeDesciption();
            // "vector of " is ten characters long, so the Substring call leaves only the element
            // kind: "vector of Numeric" becomes "Numeric".
            bool vector = type.StartsWith("vector of ");
            if (vector)
                type = type.Substring(10);
            // A name that is a StorageAttr member is stored as the cell storage. Any other name,
            // such as "System.String", is treated as a .NET type stored as BlobDotNet.
            if (!Enum.TryParse(type, out magic.cellStorageAttr))
            {
                magic.cellStorageAttr = StorageAttr.BlobDotNet;
                magic.DotNetTypeName = type;
            }
            // For a vector, cellStorageAttr keeps the element kind and storageAttr becomes
            // BlobVector; for a scalar the two fields are the same.
            magic.storageAttr = vector ? StorageAttr.BlobVector : magic.cellStorageAttr;
            return magic;
        }

        static string Xml(object value)
        {
            StringWriter xml = new StringWriter();
            new XmlSerializer(value.GetType()).Serialize(xml, value);
            return xml.ToString();
        }

        static string Arguments(params string[] types)
        {
            return Xml(new ParametersSiganture { list = types.Select(Magic).ToList() });
        }

        /// <summary>
        /// Each row gives a target, a source, the explicit flag and the expected reply value. For
        /// example, Object to String and Double to Int32 pass only when the flag is true, and a
        /// vector of Numeric and Int32[] convert both ways, but a vector never converts to a
        /// scalar.
        /// </summary>
        [Theory]
        [InlineData("System.String", "Alpha", false, "true")]
        [InlineData("System.String", "Numeric", false, "false")]
        [InlineData("System.Object", "Date", false, "true")]
        [InlineData("System.Object", "System.String", false, "true")]
        [InlineData("System.String", "System.Object", false, "false")]
        [InlineData("System.String", "System.Object", true, "true")]
        [InlineData("System.Int32", "System.Double", true, "true")]
        [InlineData("System.Int32[]", "vector of Numeric", false, "true")]
        [InlineData("System.Array", "vector of Alpha", false, "true")]
        [InlineData("System.String", "vector of Alpha", false, "false")]
        [InlineData("Unicode", "Alpha", false, "true")]
        [InlineData("Numeric", "Alpha", false, "false")]
        [InlineData("Numeric", "System.Int32", false, "true")]
        [InlineData("vector of Numeric", "vector of Numeric", false, "true")]
        [InlineData("vector of Numeric", "System.Int32[]", false, "true")]
        [InlineData("vector of Numeric", "Numeric", false, "false")]
        public void IsAssignableFrom(string target, string source, bool isExplicit, string expected)
        {
            SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
            Assert.Equal(expected, Data(service.IsAssignableFrom(Xml(Magic(target)), Xml(Magic(source)), isExplicit)).Value);
        }

        [Fact]
        public void IsAssignableFromAnUnknownTypeIsNotFound()
        {
            SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
            // "Shop.Nothing" is not a StorageAttr name, so Magic makes it a .NET type name, which
            // the service cannot resolve.
            Assert.Equal("TYPE_NOT_FOUND", Code(service.IsAssignableFrom(Xml(Magic("Shop.Nothing")), Xml(Magic("Alpha")), false)));
        }

        static string Selected(SeldaNex.SeldaNex service, string name, params string[] arguments)
        {
            string reply = service.GetTypeDescription("Shop.Cart", name, Arguments(arguments));
            return Code(reply) == "SUCCESS" ? Data(reply).Attribute("typeName").Value : Code(reply);
        }

        [Fact]
        public void GetTypeDescriptionSelectsTheOverloadTheArgumentsTake()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            // Numeric ranks Double before Int32, and a .NET type ranks itself before its base.
            Assert.Equal("System.Double", Selected(service, "Add", "Numeric"));
            Assert.Equal("System.String", Selected(service, "Take", "System.String"));
            Assert.Equal("System.Object", Selected(service, "Take", "Date"));
            // With an empty member name the constructor taking one argument is chosen, and its
            // typeName is the declaring type.
            Assert.Equal("Shop.Cart", Selected(service, "", "Alpha"));
            // Selecting the Item indexer reports the property's type, String, not the type of its
            // Int32 argument.
            Assert.Equal("System.String", Selected(service, "Item", "Numeric"));
            // params: no extra argument, and several
            Assert.Equal("System.Int32", Selected(service, "Sum", "Alpha"));
            Assert.Equal("System.Int32", Selected(service, "Sum", "Alpha", "Numeric", "Numeric"));
            // Sum's second argument must fit the Int32 params element, and Alpha does not.
            Assert.Equal("NO_SIGNATURE_MATCH", Selected(service, "Sum", "Alpha", "Alpha"));
            Assert.Equal("NO_SIGNATURE_MATCH", Selected(service, "Add", "Boolean"));
            // each Tie overload is better at one argument
            Assert.Equal("AMBIGIOUS_SIGNATURE_MATCH", Selected(service, "Tie", "Numeric", "Numeric"));
            // An empty argument string is refused with SIGNATURE_NOT_SUPPLIED instead of picking
            // an overload.
            Assert.Equal("SIGNATURE_NOT_SUPPLIED", Code(service.GetTypeDescription("Shop.Cart", "Add", "")));
        }
    }
}
