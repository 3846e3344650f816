/*
 * Sets up migrations for the ML job context with automatic migrations turned off. It seeds one Add
 * job for a student model, and that job's single task gets its methods from a repository lookup
 * for the student-add action.
 */
namespace obvoTix.Service.Migrations
{
    using System.Data.Entity.Migrations;
    using System;
    using Models;
    using System.Collections.Generic;
    using Helper;
    using Repositories;

    internal sealed class ConfigurationMLContext : DbMigrationsConfiguration<Models.MLJobContext>
    {
        public ConfigurationMLContext()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(Models.MLJobContext context)
        {
            // Matching on the fixed Guid stops repeated Seed runs from inserting a second job with
            // this key. The timestamps are reset to the current local time on each run.
            context.MLJobs.AddOrUpdate(j => j.ID, new MLJob[]
                {
                new MLJob { ID= new Guid("c1d4ca8b-5618-4abe-9601-b8453e78c7b8"), Title="MigrationJob", JobType= JobTypes.Add, ModelType= UserType.Student, TimeStamp=DateTime.Now, Item="Test" ,
                     Tasks=new List<MLTask>{ new MLTask { ID=Guid.NewGuid(), Title="InitialTask", LastRunTime=DateTime.Now, Methods=new TaskActionRepository().GetByAction(TaskActions.AddObvoTixStudent), Priority=1, RunCount=0 } } }
            }
            );
        }
    }
}
