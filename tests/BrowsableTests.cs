/*
 * Checks the property sheet the service builds for a Windows Forms Button. It also checks the id
 * helpers on their own: ids from GetPropertyId, and the duplicate pass fixDoubleIds, which is
 * private and reached by reflection.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using SeldaNex;
using Xunit;
using static Tests.Fixtures;

namespace Tests
{
    public class BrowsableTests
    {
        [Fact]
        public void PropertySheetOfAButton()
        {
            SeldaNex.SeldaNex service = Service(typeof(System.Windows.Forms.Button).Assembly.Location);
            XElement data = Data(service.GetBrowsableProperties("System.Windows.Forms.Button"));
            List<XElement> properties = data.Element("BrowsablePropertiesList").Elements().ToList();
            string[] names = properties.Select(p => (string)p.Attribute("displayName")).ToArray();
            // Properties must come ordered by display name, ignoring case, and the listed common
            // ones must be absent from the sheet.
            Assert.Equal(names.OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase), names);
            Assert.Contains("Text", names);
            Assert.Empty(names.Intersect(new[] { "Location", "Size", "TabIndex", "TabStop", "Enabled", "Visible" }));

            int[] ids = properties.Select(p => (int)p.Attribute("id")).ToArray();
            // Every id is at least 10000, and no two are equal after the service's own duplicate
            // pass.
            Assert.All(ids, id => Assert.True(id >= 10000));
            Assert.Equal(ids.Length, ids.Distinct().Count());
            // TextAlign's value is the Button default, so values are read from an instance.
            Assert.Equal("MiddleCenter", (string)properties.Single(p => (string)p.Attribute("name") == "TextAlign").Attribute("value"));

            List<XElement> categories = data.Element("CategoriesList").Elements().ToList();
            Assert.Equal(categories.Select(c => (string)c.Attribute("name")).OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase), categories.Select(c => (string)c.Attribute("name")));
            // Categories are ordered by name, and idx runs 0, 1, 2 and so on in that order. Their
            // property lists together hold as many entries as the flat list.
            Assert.Equal(Enumerable.Range(0, categories.Count), categories.Select(c => (int)c.Attribute("idx")));
            Assert.Equal(names.Length, categories.Sum(c => c.Element("properties").Elements().Count()));
            XElement appearance = categories.Single(c => (string)c.Attribute("name") == "Appearance");
            string[] inAppearance = Names(appearance.Element("properties"));
            Assert.Contains("TextAlign", inAppearance);
            Assert.Equal(inAppearance.OrderBy(n => n, System.StringComparer.OrdinalIgnoreCase), inAppearance);

            // An unknown type name gives TYPE_NOT_FOUND rather than an exception.
            Assert.Equal("TYPE_NOT_FOUND", Code(service.GetBrowsableProperties("System.Windows.Forms.Nothing")));
        }

        [Fact]
        public void PropertyIdsStartAt10000AndAreMadeUnique()
        {
            // Worked values: hashes -40000, 200 and 400000 map to 10000, 10050 and 100000.
            Assert.Equal(10000, SeldaNex.SeldaNex.GetPropertyId(-40000));
            Assert.Equal(10050, SeldaNex.SeldaNex.GetPropertyId(200));
            Assert.Equal(100000, SeldaNex.SeldaNex.GetPropertyId(400000));

            List<BrowsableProperty> properties = new List<BrowsableProperty>
            {
                new BrowsableProperty { id = 10050 }, new BrowsableProperty { id = 10050 }, new BrowsableProperty { id = 12512 }
            };
            typeof(SeldaNex.SeldaNex).GetMethod("fixDoubleIds", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(new SeldaNex.SeldaNex(), new object[] { properties });
            // The first 10050 and 12512 stay; the second 10050 becomes 13128, which clashes with
            // neither.
            Assert.Equal(new[] { 10050, 12512, 13128 }, properties.Select(p => p.id));
        }
    }
}
