namespace obvoTix.School.Synchronization.Jobs
{
    using System;
    using Microsoft.SharePoint.Administration;
    using obvoTix.School.Synchronization.Enums;
    using obvoTix.School.Synchronization.Helper;

    /// <summary>
    /// Job Definition for the synchronization of my School User Profile MySites
    /// </summary>
    public class MySiteSynchronisation : SPJobDefinition
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MySiteSynchronisation"/> class.
        /// </summary>
        /// <param name="jobName">Name of the job.</param>
        /// <param name="webApplication">The web application.</param>
        public MySiteSynchronisation(string jobName, SPWebApplication webApplication)
            : base(jobName, webApplication, null, SPJobLockType.ContentDatabase)
        {
            // The title is what administrators see in the timer job list; the parameterless
            // constructor leaves it unset because SharePoint rehydrates persisted jobs through it.
            this.Title = Constants.MYSITE_JOB_TITLE;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MySiteSynchronisation"/> class.
        /// </summary>
		public MySiteSynchronisation()
            : base()
        {
        }

        /// <summary>
        /// Executes the specified content database ID.
        /// </summary>
        /// <param name="contentDatabaseID">The content database ID.</param>
        public override void Execute(Guid contentDatabaseID)
        {
            // Catching everything keeps a failed run from escaping the timer service; the error
            // goes to the diagnostic log instead.
            try
            {
                SynchronizationHelper helper = new SynchronizationHelper();
                helper.CheckAndCreateMySites(contentDatabaseID);
            }
            catch (Exception ex)
            {
                // The category reuses the job title so log entries can be filtered by job.
                SPDiagnosticsCategory category = new SPDiagnosticsCategory(Constants.MYSITE_JOB_TITLE, TraceSeverity.Unexpected, EventSeverity.Error);
                SPDiagnosticsService.Local.WriteTrace(0, category, TraceSeverity.Unexpected, ex.Message, ex.StackTrace);
            }
        }
    }
}
