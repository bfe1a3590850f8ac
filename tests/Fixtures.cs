/*
 * Builds the two test assemblies with CodeDom when the class is first used, and offers helpers for
 * the tests. Service loads the given paths into a new service and insists on SUCCESS for each.
 * Code, Data and Names pick parts out of a reply's XML. Every reply is expected to hold a result
 * element with a code beside its data element.
 */
using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Two small assemblies for the service to load, built once a run: FixA, and FixB, which
    /// shares namespace Shop with FixA, holds a second Shop.Dup and a namespace named as FixA's
    /// type Shop.Cart.
    /// </summary>
    static class Fixtures
    {
        /// <summary>
        /// FixA's Cart gathers member shapes: overloaded constructors and methods, a mirrored Tie
        /// pair, a params and a ref parameter, an indexer, a static field, an event with a
        /// Description, and a nested type.
        /// </summary>
        internal static readonly string FixA = Build("FixA", @"
namespace Shop {
    public class Cart {
        public int Count;
        public static string Label;
        public System.Collections.ArrayList Bag;
        public string this[int i] { get { return """"; } }
        [System.ComponentModel.Description(""raised on change"")]
        public event System.EventHandler Changed;
        public Cart() {}
        public Cart(string name) {}
        public int Add(int a) { return a; }
        public double Add(double a) { return a; }
        public object Take(object o) { return o; }
        public string Take(string s) { return s; }
        public void Tie(int a, double b) {}
        public void Tie(double a, int b) {}
        public int Sum(string s, params int[] rest) { return 0; }
        public void Swap(ref int a) {}
        public class Part {}
    }
    public class Dup {}
}
namespace Shop.Sub { public class Inner {} }
public class Loose {}");

        internal static readonly string FixB = Build("FixB", @"
namespace Shop { public class Dup {} public class Extra {} }
namespace Shop.Cart { public class Deep {} }");

        static string Build(string name, string code)
        {
            // A fresh GUID folder keeps each build apart, while the file keeps the plain name so
            // it matches the assembly name.
            string path = Path.Combine(Path.GetTempPath(), "seldanex-" + Guid.NewGuid(), name + ".dll");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(
                new CompilerParameters(new[] { "System.dll" }, path), code);
            // A failed build fails the static initializer, and with it every test that touches
            // Fixtures.
            Assert.False(results.Errors.HasErrors);
            return path;
        }

        internal static SeldaNex.SeldaNex Service(params string[] paths)
        {
            SeldaNex.SeldaNex service = new SeldaNex.SeldaNex();
            foreach (string path in paths)
                Assert.Equal("SUCCESS", Code(service.LoadAssembly(path, true)));
            return service;
        }

        internal static string Code(string reply)
        {
            return XElement.Parse(reply).Element("result").Element("code").Value;
        }

        /// <summary>the reply's data element</summary>
        internal static XElement Data(string reply)
        {
            // Picks the first child not named result; First throws when there is none.
            return XElement.Parse(reply).Elements().First(e => e.Name != "result");
        }

        internal static string[] Names(XElement list)
        {
            return list.Elements().Select(e => (string)e.Attribute("name")).ToArray();
        }
    }
}
