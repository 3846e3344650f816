using System.Net;
using Xunit;

namespace Tests
{
    // Core.svc as its REST callers use it, against the running service stack.
    public class CoreServiceTests
    {
        static string Get(string route)
        {
            using (var client = new WebClient { Encoding = System.Text.Encoding.UTF8 })
                return client.DownloadString("https://coreservice.example:43123/Services/Core.svc/" + route);
        }

        [Fact]
        public void J005_27_answers_settings_lookups()
        {
            Assert.Equal("[\"administrator\",\"spdirservice\"]", Get("Settings/SystemAccounts"));
            Assert.Equal("\"2026\"", Get("Settings/SchoolYear"));
            Assert.Contains("\"Field\":\"Benutzername\"", Get("Settings/Validations"));
            Assert.Contains("{\"IsOnline\":true,\"System\":\"ActiveDirectory\"}", Get("Settings/SystemStatus"));
        }
    }
}
