using Microsoft.SharePoint;
using Microsoft.SharePoint.Administration;
using obvoTix.School.Synchronization.Enums;
using obvoTix.School.Synchronization.Jobs;
using System;
using System.Runtime.InteropServices;

namespace obvoTix.School.Synchronization.Features.Timer
{
    [Guid("4685282d-5174-4c7d-96f4-1a8a11e100b7")]
    public class TimerEventReceiver : SPFeatureReceiver
    {
        public override void FeatureActivated(SPFeatureReceiverProperties properties)
        {
            try
            {
                SPSite site = Site(properties);

                // Destroy jobs
                DeleteJobs(site);

                // Instanciate and register the computer synchronization job
                ComputerSynchronization computerSynchronization = new obvoTix.School.Synchronization.Jobs.ComputerSynchronization(Constants.COMPUTER_JOB_NAME, site.WebApplication);

                SPDailySchedule computerSchedule = new SPDailySchedule();
                computerSchedule.BeginHour = 5; // 5am
                computerSchedule.BeginMinute = 0;
                computerSchedule.BeginSecond = 0;
                computerSchedule.EndHour = 6; // 6:45am
                computerSchedule.EndMinute = 45;
                computerSchedule.EndSecond = 0;
                computerSynchronization.Schedule = computerSchedule;
                computerSynchronization.Update();


                // Instanciate and register the synchronization job for printers
                PrinterSynchronization printerSyncronization = new obvoTix.School.Synchronization.Jobs.PrinterSynchronization(Constants.PRINTER_JOB_NAME, site.WebApplication);

                SPMinuteSchedule printerSchedule = new SPMinuteSchedule();
                printerSchedule.BeginSecond = 0;
                printerSchedule.EndSecond = 59;
                printerSchedule.Interval = 15;
                printerSyncronization.Schedule = printerSchedule;
                printerSyncronization.Update();

            }
            catch (Exception ex)
            {
                SPDiagnosticsService.Local.WriteTrace(0,
                            new SPDiagnosticsCategory("obvoTix", TraceSeverity.Unexpected, EventSeverity.Error),
                            TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }

        public override void FeatureDeactivating(SPFeatureReceiverProperties properties)
        {
            DeleteJobs(Site(properties));
        }

        private static SPSite Site(SPFeatureReceiverProperties properties)
        {
            SPSite site = properties.Feature.Parent as SPSite;
            if (site == null)
            { site = (properties.Feature.Parent as SPWebApplication).Sites[0]; }
            return site;
        }

        private static void DeleteJobs(SPSite site)
        {
            foreach (SPJobDefinition job in site.WebApplication.JobDefinitions)
            {
                if (job.Name == Constants.COMPUTER_JOB_NAME) job.Delete();
                else if (job.Name == Constants.PRINTER_JOB_NAME) job.Delete();
            }
        }
    }
}
