namespace obvoTix.School.Synchronization.Jobs
{
    using System;
    using Microsoft.SharePoint.Administration;
    using obvoTix.School.Synchronization.Enums;
    using obvoTix.School.Synchronization.Helper;

    /// <summary>
    /// Job Definition for the synchronization of LDAP Computers and School MySites
    /// </summary>
    public class ComputerSynchronization : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerSynchronization"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public ComputerSynchronization(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            // The title shown in the timer job list; persisted jobs are rehydrated through the
            // parameterless constructor, which leaves it unset.
            this.Title = Constants.COMPUTER_JOB_TITLE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ComputerSynchronization"/> class.
        /// </summary>
        public ComputerSynchronization()
            : base()
        {
        }

        /// <summary>
        /// Executes the specified content database ID.
        /// </summary>
        /// <param name="contentDatabaseID">The content database ID.</param>
        public override void Execute(Guid contentDatabaseID)
        {
            // Exceptions are caught so a failed run does not escape to the timer service; they are
            // logged instead.
            try
            {
                SynchronizationHelper helper = new SynchronizationHelper();
                // Importing first lets the update pass that follows also cover the new computers.
                helper.ImportNewComputers(contentDatabaseID);

                helper.ExecuteComputerSynchronization(contentDatabaseID);
            }
            catch (Exception ex)
            {
                // Using the job title as the category makes these entries filterable by job in the
                // diagnostic log.
                SPDiagnosticsCategory category = new SPDiagnosticsCategory(Constants.COMPUTER_JOB_TITLE, TraceSeverity.Unexpected, EventSeverity.Error);
                SPDiagnosticsService.Local.WriteTrace(0, category, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }
    }
}
