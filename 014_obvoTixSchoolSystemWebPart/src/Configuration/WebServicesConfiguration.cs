using System;
using System.ServiceModel;
using obvoTix.ServiceReferences.PrinterDirectoryService;

namespace obvoTix.School.SystemWebPart.Configuration
{
    /// <summary>
    /// The service clients of the ribbon pages (012), with the printer client of the printer page.
    /// </summary>
    internal class WebServicesConfiguration : obvoTix.School.SPRibbon.Configuration.WebServicesConfiguration
    {
        internal static PrinterDirectoryServiceClient PrinterDirectoryServiceClient
        {
            get { return new PrinterDirectoryServiceClient(new WSHttpBinding(SecurityMode.Transport), new EndpointAddress(new Uri("https://services.example:43123/Services/PrinterDirectoryService.svc"))); }
        }
    }
}
