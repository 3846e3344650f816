/*
 * Creates the schema for jobs and their tasks: MLJobs keys each job by a Guid, and MLTasks rows
 * may point at a job through MLJob_ID.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.MLJobs",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Title = c.String(nullable: false),
                        TimeStamp = c.DateTime(nullable: false),
                        JobType = c.Int(nullable: false),
                        ModelType = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // MLJob_ID is given no nullable argument, so it allows null and a task can exist
            // without a job; the index serves lookups of a job's tasks.
            CreateTable(
                "dbo.MLTasks",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Method = c.Guid(nullable: false),
                        Priority = c.Int(nullable: false),
                        MLJob_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.MLJobs", t => t.MLJob_ID)
                .Index(t => t.MLJob_ID);
            
        }
        
        public override void Down()
        {
            // The key and index go first, and MLTasks is dropped before MLJobs because its rows
            // reference that table.
            DropForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs");
            DropIndex("dbo.MLTasks", new[] { "MLJob_ID" });
            DropTable("dbo.MLTasks");
            DropTable("dbo.MLJobs");
        }
    }
}
