/*
 * Checks the assembly-cache list and the compile call against the service's XML replies.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class CacheAndCompileTests
    {
        [Fact]
        public void AssembliesListGivesTheCacheSortedWithPaths()
        {
            XElement list = Data(new SeldaNex.SeldaNex().AssembliesList());
            string[] names = Names(list);
            // Names come sorted by the current culture, each with a version and an existing file
            // path. The Forms entry must carry the version of the Forms assembly this test runs
            // with.
            Assert.Equal(names.OrderBy(n => n, StringComparer.CurrentCulture), names);
            XElement forms = list.Elements().First(e => (string)e.Attribute("name") == "System.Windows.Forms");
            Assert.Equal(typeof(System.Windows.Forms.Form).Assembly.GetName().Version.ToString(), (string)forms.Attribute("version"));
            Assert.All(list.Elements(), e => Assert.True(File.Exists((string)e.Attribute("path")), (string)e.Attribute("path")));
        }

        [Fact]
        public void CompileCodeChecksBuildsAndReportsErrors()
        {
            SeldaNex.SeldaNex service = Service(FixA);
            // Check uses Shop.Cart from the loaded FixA, so compiling sees the loaded assemblies.
            // checkOnly true gives SUCCESS with no CompiledCode element.
            string reply = service.CompileCode("public class Check { public Shop.Cart cart = new Shop.Cart(); }", true);
            Assert.Equal("SUCCESS", Code(reply));
            Assert.Null(XElement.Parse(reply).Element("CompiledCode"));

            // With checkOnly false, the data is the built assembly as base64, loadable from bytes.
            Assembly built = Assembly.Load(Convert.FromBase64String(Data(service.CompileCode("public class Built { }", false)).Value));
            Assert.NotNull(built.GetType("Built"));
            // An unused-variable warning alone still gives SUCCESS, while a syntax error gives
            // COMPILE_ERROR listing CS1525.
            Assert.Equal("SUCCESS", Code(service.CompileCode("public class Warned { void M() { int unused; } }", true)));

            reply = service.CompileCode("public class Broken { int x = ; }", true);
            Assert.Equal("COMPILE_ERROR", Code(reply));
            Assert.Contains("CS1525", XElement.Parse(reply).Element("result").Element("compileErrors").Value);
        }
    }
}
