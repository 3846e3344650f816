using System.IO;
using System.Reflection;
using Xunit;

namespace Tests
{
    public class RightFixTests
    {
        [Fact]
        public void J001_1_starts_the_acl_reset_on_the_folder_with_its_log()
        {
            const string log = @"D:\obvoTix\Logs\Rechte-Bereinigung\SetACL.txt";
            Directory.CreateDirectory(@"D:\MLData\Tausch\RightFixTest\Klassen");
            RechteBereinigungTests.Allow(@"D:\MLData\Tausch\RightFixTest\Klassen", "G_Lehrer_RFT");
            File.Delete(log);

            typeof(RightFix.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { @"D:\MLData\Tausch\RightFixTest\" } });

            ServiceTests.Eventually(() => File.Exists(log) && File.ReadAllText(log).Contains("RightFixTest/Klassen"));
            Assert.Contains(@"SetACL D:\MLData\Tausch\RightFixTest\  -ot file -actn rstchldrn -rst dacl,sacl", File.ReadAllText(log));
            // The folders below it inherit again: their explicit rules are gone.
            Assert.Empty(DirectoryServiceTests.Rights(@"D:\MLData\Tausch\RightFixTest\Klassen"));
            Directory.Delete(@"D:\MLData\Tausch\RightFixTest", true);
        }
    }
}
