/*
 * Holds one private ConfigurationHelper, created once when the static class initializes.
 */
using obvoTix.Shared.Helper;

namespace obvoTix.DirectoryService.ServiceConfiguration
{
    internal static class WebServicesConfiguration
    {
        private static ConfigurationHelper configurationHelper = new ConfigurationHelper();
    }
}
