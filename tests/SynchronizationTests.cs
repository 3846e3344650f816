using System;
using System.IO;
using System.Linq;
using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using Xunit;

namespace Tests
{
    // 013's timer jobs, registered by its feature and run as the timer service runs them, against the
    // running directory and 005.
    public class SynchronizationTests
    {
        const string School = "https://intranet.example/schulkonsole";
        static readonly string Feature = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../013_obvoTixSchoolSynchronization/Features/Timer"));

        static string[] Jobs()
        {
            using (var site = new SPSite(School)) return site.WebApplication.JobDefinitions.Select(job => job.Name).ToArray();
        }

        internal static SPListItem Listed(string list, string title)
        {
            using (var site = new SPSite(School)) return site.OpenWeb().Lists[list].Items.OfType<SPListItem>().FirstOrDefault(item => item.Title == title);
        }

        // Runs a job of the feature as the timer service does, with the feature active for that run only.
        static void Run(string job)
        {
            Microsoft.SharePoint.Farm.Features.Activate(Feature, School);
            try { SPJobDefinition.Run(job); }
            finally { Microsoft.SharePoint.Farm.Features.Deactivate(Feature, School); }
        }

        [Fact]
        public void J013_3_registers_and_removes_the_synchronization_jobs()
        {
            Microsoft.SharePoint.Farm.Features.Activate(Feature, School);
            Assert.Contains("obvoTix.School.Synchronization.Computer", Jobs());
            Assert.Contains("obvoTix.School.Synchronization.Printer", Jobs());
            Microsoft.SharePoint.Farm.Features.Deactivate(Feature, School);
            Assert.DoesNotContain("obvoTix.School.Synchronization.Computer", Jobs());
        }

        // A PC's name resolves as the school's DNS has it, here through /etc/hosts, to an address the client PC
        // agent stand-in answers on; the entry goes when the test ends.
        internal sealed class Resolves : IDisposable
        {
            readonly string line;

            public Resolves(string name, string address) => File.AppendAllText("/etc/hosts", (line = address + " " + name + " # test PC") + "\n");

            public void Dispose() => File.WriteAllLines("/etc/hosts", File.ReadAllLines("/etc/hosts").Where(l => l != line));
        }

        // The imported PC whose name resolves has its address, room and status; the other one lands without an address.
        internal static void Imported(string resolved, string address, string room, string other)
        {
            Assert.Equal(address, Listed("Computer", resolved)["IpAdresse"]);
            Assert.Equal(room, new SPFieldLookupValue(Listed("Computer", resolved)["RaumLookup"].ToString()).LookupValue);
            Assert.Contains(resolved + " " + obvoTix.Shared.Enums.ClientActionType.GetStatus, DirectoryServiceTests.AgentLog);
            Assert.Equal("", Listed("Computer", other)["IpAdresse"]);
            Assert.DoesNotContain(other + " " + obvoTix.Shared.Enums.ClientActionType.GetStatus, DirectoryServiceTests.AgentLog);
        }

        [Fact]
        public void J013_1_syncs_computers_from_the_directory_into_the_list()
        {
            DirectoryServiceTests.Rooms.addRoom("R131");
            DirectoryServiceTests.Computers.addComputer("PC1311", "R131");
            DirectoryServiceTests.Computers.addComputer("PC1312", "R131");
            DirectoryServiceTests.AddItem("Computer", ("Title", "PC1399"));
            // with 007's receivers active, as on a school's console
            using (new EventTests())
            using (new Resolves("PC1311", "127.0.0.131"))
                Run("obvoTix.School.Synchronization.Computer");
            Imported("PC1311", "127.0.0.131", "R131", "PC1312");
            Assert.Null(Listed("Computer", "PC1399"));
        }

        [Fact]
        public void J013_2_syncs_printers_from_the_directory_into_the_list()
        {
            DirectoryServiceTests.Rooms.addRoom("R132");
            // with the printer's own name
            DirectoryServiceTests.PublishPrinter("R132", "DR1321", "DR1321");
            Run("obvoTix.School.Synchronization.Printer");
            Assert.Equal("R132", new SPFieldLookupValue(Listed("Drucker", "DR1321")["Room"].ToString()).LookupValue);
        }
    }
}
