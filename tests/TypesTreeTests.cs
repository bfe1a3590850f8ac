/*
 * Tests loading and unloading assemblies in the SeldaNex service and browsing what they contain,
 * through type listings, single-member descriptions and the whole tree as XML. FixA and FixB both
 * fill the Shop namespace. FixB adds Shop.Extra and Shop.Cart.Deep and a second Shop.Dup, so those
 * names depend on which fixtures are loaded. Each test builds its own service, so no state is
 * shared between tests.
 */
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class TypesTreeTests
    {
        /// <summary>
        /// 511 sets the nine low bits and is passed as the element-type mask, where a single
        /// ElementTypes value narrows the listing.
        /// </summary>
        const int All = 511;

        [Fact]
        public void LoadAssemblyNamesItAndRefusesASecondOrBadLoad()
        {
            SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
            XElement name = Data(service.LoadAssembly(FixA, false));
            Assert.Equal("FixA", (string)name.Attribute("name"));
            Assert.Equal("0.0.0.0", (string)name.Attribute("version"));
            Assert.Equal("ALREADY_LOADED", Code(service.LoadAssembly(FixA, false)));
            // GetTempFileName creates an empty file, which cannot load as an assembly.
            Assert.Equal("LOAD_FAILED", Code(service.LoadAssembly(Path.GetTempFileName(), false)));
        }

        [Fact]
        public void IsValidAssemblyOnlyForAssemblies()
        {
            SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
            Assert.True(service.IsValidAssembly(FixA));
            Assert.False(service.IsValidAssembly(Path.GetTempFileName()));
        }

        [Fact]
        public void UnloadKeepsANamespaceThatAnotherAssemblyFills()
        {
            SeldaNex.SeldaNex service = Service(FixA, FixB);
            // Extra comes from FixB, so it is listed only while FixB is loaded.
            Assert.Contains("Extra", Names(Data(service.GetTypesList("Shop", All, false, true))));

            Assert.Equal("SUCCESS", Code(service.UnLoadAssembly("FixB")));
            // Shop outlives the FixB unload because FixA still fills it, while FixB's Deep type
            // under Shop.Cart disappears.
            Assert.Equal(new[] { "Cart", "Dup", "Sub" }, Names(Data(service.GetTypesList("Shop", All, false, true))));
            Assert.Equal("TYPE_NOT_FOUND", Code(service.GetTypesList("Shop.Cart.Deep", All, false, true)));

            Assert.Equal("SUCCESS", Code(service.UnLoadAssembly("FixA")));
            Assert.Equal("TYPE_NOT_FOUND", Code(service.GetTypesList("Shop", All, false, true)));
            // Unloading a name a second time reports it as not found rather than succeeding again.
            Assert.Equal("ASSEMBLY_NOT_FOUND", Code(service.UnLoadAssembly("FixA")));
        }

        [Fact]
        public void AssemblyPropertiesTellsAStrongName()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            XElement fixA = Data(service.AssemblyProperties("FixA"));
            Assert.Equal("FixA", fixA.Element("identity").Value);
            Assert.Equal("0.0.0.0", fixA.Element("version").Value);
            Assert.Equal("false", fixA.Element("strongName").Value);
            // mscorlib is described without being loaded explicitly and reports a strong name.
            Assert.Equal("true", Data(service.AssemblyProperties("mscorlib")).Element("strongName").Value);
            Assert.Equal("ASSEMBLY_NOT_FOUND", Code(service.AssemblyProperties("nothing")));
        }

        [Fact]
        public void GetTypesListOfNamespacesAndTypes()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            XElement top = Data(service.GetTypesList("", All, false, true));
            Assert.Contains("Shop", Names(top));
            Assert.Contains("System", Names(top));
            // Loose has no namespace, so it is listed at the top level beside namespaces, as a
            // TypeInfo.
            Assert.Equal("TypeInfo", (string)top.Elements().First(e => (string)e.Attribute("name") == "Loose").Attribute("elementType"));

            // Inherited Object members are listed too, and overloaded names such as Add appear
            // once.
            Assert.Equal(new[] { "Add", "Bag", "Changed", "Count", "Equals", "GetHashCode", "GetType", "Item", "Part", "Sum", "Swap", "Take", "Tie", "ToString" },
                Names(Data(service.GetTypesList("Shop.Cart", All, false, true))));
            // The true flag narrows the listing to static members: Label is the static field and
            // Count the instance one, as the description test shows.
            Assert.Equal(new[] { "Label" }, Names(Data(service.GetTypesList("Shop.Cart", (int)SeldaNex.ElementTypes.Field, true, true))));
            Assert.Equal("TYPE_NOT_FOUND", Code(service.GetTypesList("Shop.Nothing", All, false, true)));
        }

        [Fact]
        public void GetTypeDescriptionOfMembersTypesAndNamespaces()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            XElement count = Data(service.GetTypeDescription("Shop.Cart", "Count", ""));
            Assert.Equal("Field System.Int32 false", Describe(count));
            Assert.Equal("Field System.String true", Describe(Data(service.GetTypeDescription("Shop.Cart", "Label", ""))));
            Assert.Equal("true", (string)Data(service.GetTypeDescription("Shop.Cart", "Bag", "")).Attribute("hasIndexer"));
            Assert.Equal("NestedType Shop.Cart+Part true", Describe(Data(service.GetTypeDescription("Shop.Cart", "Part", ""))));
            Assert.Equal("Namespace Shop.Sub false", Describe(Data(service.GetTypeDescription("Shop", "Sub", ""))));
            Assert.Equal("TypeInfo Shop.Cart false", Describe(Data(service.GetTypeDescription("Shop.Cart", "", ""))));
            // The "[]" member of an array type describes its element type; on a non-array type it
            // gives INVALID_TYPE.
            Assert.Equal("TypeInfo System.Int32 false", Describe(Data(service.GetTypeDescription("System.Int32[]", "[]", ""))));
        }

        static string Describe(XElement info)
        {
            return info.Attribute("elementType").Value + " " + info.Attribute("typeName").Value + " " + info.Attribute("isStatic").Value;
        }

        [Fact]
        public void GetTypeDescriptionErrors()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            Assert.Equal("MEMBER_NOT_FOUND", Code(service.GetTypeDescription("Shop.Cart", "Nothing", "")));
            // A namespace has no members to look up, so asking one for a member is INVALID_TYPE
            // rather than MEMBER_NOT_FOUND.
            Assert.Equal("INVALID_TYPE", Code(service.GetTypeDescription("Shop", "Nothing", "")));
            Assert.Equal("INVALID_TYPE", Code(service.GetTypeDescription("Shop.Cart", "[]", "")));
            Assert.Equal("TYPE_NOT_FOUND", Code(service.GetTypeDescription("Nothing", "", "")));

            Assert.Equal("SUCCESS", Code(service.LoadAssembly(FixB, true)));
            // With both fixtures loaded, Shop.Dup resolves to two types.
            Assert.Equal("AMBIGIOUS_TYPE", Code(service.GetTypeDescription("Shop.Dup", "", "")));
        }

        [Fact]
        public void TreeXmlNestsNamespacesAndTypes()
        {
            SeldaNex.SeldaNex service = Service(FixB, FixA);
            string tree = service.getTreeXML();
            // The root node is a namespace with an empty name, and every other namespace and type
            // nests under it.
            Assert.StartsWith("<Namespace name=\"\">", tree);

            // A type sorts before a namespace of the same name, and the two make the node invalid.
            Assert.Contains("<Class name=\"Shop.Cart\" valid=\"false\"><Class name=\"Shop.Cart.Deep\"></Class>" +
                "<Class name=\"Shop.Cart+Part\"></Class></Class>", tree);
            Assert.Contains("<Namespace name=\"Shop.Sub\"><Class name=\"Shop.Sub.Inner\"></Class></Namespace>", tree);
        }
    }
}
