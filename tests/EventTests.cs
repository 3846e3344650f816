using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Xunit;

namespace Tests
{
    // 007's receivers, registered by its feature, fired by item events in the SharePoint stand-in
    // against the running services. The feature is active for each test only, so the other tests'
    // list items stay plain.
    public class EventTests : IDisposable
    {
        const string School = "https://intranet.example/schulkonsole";
        static readonly string Feature = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../007_obvoTixSchoolEvent/Features/SchoolEvents"));

        public EventTests() => Microsoft.SharePoint.Farm.Features.Activate(Feature, School);

        public void Dispose() => Microsoft.SharePoint.Farm.Features.Deactivate(Feature, School);

        static SPListItem Add(string list, params (string Field, object Value)[] values)
        {
            using (var site = new SPSite(School))
            {
                var item = site.OpenWeb().Lists[list].Items.Add();
                foreach (var value in values) item[value.Field] = value.Value;
                item.Update();
                return item;
            }
        }

        static SPListItem Item(string list, int id)
        {
            using (var site = new SPSite(School)) return site.OpenWeb().Lists[list].GetItemById(id);
        }

        static string Dn(string filter) => DirectoryServiceTests.Dn(filter);

        [Fact]
        public void J007_1_registers_a_school_type_with_its_groups()
        {
            Add("Schularten", ("Title", "Oberschule"), ("Kuerzel", "OBS"));
            Assert.NotNull(Dn("(&(objectClass=organizationalUnit)(ou=OBS))"));
            Assert.NotNull(Dn("(cn=G_Lehrer_OBS)"));
            Assert.True(Directory.Exists(@"D:\MLData\Benutzer\Schueler\OBS"));
        }

        [Fact]
        public void J007_4_creates_a_class_with_groups_and_site()
        {
            var school = Add("Schularten", ("Title", "Gesamtschule Ost"), ("Kuerzel", "GSO"));
            Add("Klassen", ("Title", "8d"), ("SchulartenLookup", school.ID.ToString()), ("FirewallKategorie", "1;#Schule"), ("RechteLaufwerk", "Schüler lesend und schreibend"));
            Assert.NotNull(Dn("(cn=G_Schueler_GSO_GSO_8d_2026)"));
            Assert.NotNull(Dn("(cn=obvoTix_GSO8d)"));
            using (var site = new SPSite("https://arbeitsbereiche/klassen/2026_GSO_8d")) Assert.Equal("https://arbeitsbereiche/klassen/2026_GSO_8d", site.Url);
        }

        [Fact]
        public void J007_15_registers_a_classroom()
        {
            Add("Räume", ("Title", "R301"));
            Assert.NotNull(Dn("(&(ou=R301)(objectClass=organizationalUnit))"));
        }

        [Fact]
        public void J007_20_removes_a_printer_in_two_steps()
        {
            var printer = Add("Drucker", ("Title", "DR2001"));
            var cancelled = Assert.Throws<SPException>(() => printer.Delete());
            Assert.StartsWith("Der Drucker wurde deaktiviert.", cancelled.Message);
            Assert.True(Convert.ToBoolean(Item("Drucker", printer.ID)["Disabled"]));
        }
    }
}
