namespace obvoTix.School.Synchronization.Jobs
{
    using System;
    using Microsoft.SharePoint.Administration;
    using obvoTix.School.Synchronization.Enums;
    using obvoTix.School.Synchronization.Helper;

    /// <summary>
    /// Job Definition for the synchronization of LDAP Printers and School Users
    /// </summary>
    public class PrinterSynchronization : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterSynchronization"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public PrinterSynchronization(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.Job)
        {
            // The title shown in the timer job list; SharePoint rehydrates persisted jobs through
            // the parameterless constructor, which leaves it unset.
            this.Title = Constants.PRINTER_JOB_TITLE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="PrinterSynchronization"/> class.
        /// </summary>
        public PrinterSynchronization()
            : base()
        {
        }

        /// <summary>
        /// Executes the specified content database ID.
        /// </summary>
        /// <param name="contentDatabaseID">The content database ID.</param>
        public override void Execute(Guid contentDatabaseID)
        {
            // Nothing here catches exceptions, so a failure propagates to the timer service
            // instead of reaching the diagnostic log like the computer jobs.
            SynchronizationHelper helper = new SynchronizationHelper();
            // The job lock is Job, so the framework runs this on one server at a time for each
            // run.
            helper.ExecutePrinterSynchronization(contentDatabaseID);
        }
    }
}
