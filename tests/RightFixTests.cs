using System.IO;
using System.Reflection;
using System.Threading;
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
            File.Delete(log);

            typeof(RightFix.Program).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static)
                .Invoke(null, new object[] { new[] { @"D:\MLData\Tausch\RightFixTest\" } });

            for (int i = 0; i < 100 && !File.Exists(log); i++) Thread.Sleep(100);
            Thread.Sleep(200);
            string written = File.ReadAllText(log);
            Assert.Contains(@"SetACL D:\MLData\Tausch\RightFixTest\  -ot file -actn rstchldrn -rst dacl,sacl", written);
            Assert.Contains("RightFixTest/Klassen", written);
            Directory.Delete(@"D:\MLData\Tausch\RightFixTest", true);
        }
    }
}
