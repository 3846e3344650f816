/*
 * Entity Framework migration whose Up creates three tables linked by nullable foreign keys
 * (MLJobs, then MLTasks pointing to a job, then DtoMethods pointing to a task) and drops
 * ShareFiles. Down reverses this: it recreates ShareFiles and removes the three tables
 * child-first. Parents are created before children because each foreign key needs its referenced
 * table to exist.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialJobsSchema : DbMigration
    {
        public override void Up()
        {
            CreateTable(
                "dbo.MLJobs",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        GUID = c.String(nullable: false),
                        DateTime = c.DateTime(nullable: false),
                        JobStatus = c.Int(nullable: false),
                        JobType = c.Int(nullable: false),
                        Note = c.String(),
                    })
                .PrimaryKey(t => t.ID);

            // MLJob_ID is nullable, so a task can exist without a job; the index on it serves
            // lookups through the foreign key.
            CreateTable(
                "dbo.MLTasks",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        GUID = c.String(nullable: false),
                        TaskStatus = c.Int(nullable: false),
                        TaskType = c.Int(nullable: false),
                        DateTime = c.DateTime(nullable: false),
                        Priority = c.Int(nullable: false),
                        MLJob_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.MLJobs", t => t.MLJob_ID)
                .Index(t => t.MLJob_ID);

            CreateTable(
                "dbo.DtoMethods",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        WM = c.String(nullable: false),
                        Method = c.String(nullable: false),
                        Parameter = c.String(),
                        MLTask_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.MLTasks", t => t.MLTask_ID)
                .Index(t => t.MLTask_ID);
            // Dropping ShareFiles discards its rows; Down rebuilds only the columns, not the data.
            DropTable("dbo.ShareFiles");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        FullFilePath = c.String(),
                        DateCreated = c.DateTime(nullable: false),
                        Status = c.String(),
                        TimeStamps = c.String(),
                        Items = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // Foreign keys and indexes go first, and tables are dropped DtoMethods, MLTasks,
            // MLJobs, because a table cannot be dropped while another still references it.
            DropForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs");
            DropForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks");
            DropIndex("dbo.DtoMethods", new[] { "MLTask_ID" });
            DropIndex("dbo.MLTasks", new[] { "MLJob_ID" });
            DropTable("dbo.DtoMethods");
            DropTable("dbo.MLTasks");
            DropTable("dbo.MLJobs");
        }
    }
}
