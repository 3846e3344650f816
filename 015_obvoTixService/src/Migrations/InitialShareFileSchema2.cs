/*
 * Entity Framework migration that swaps the MLJobs, MLTasks and DtoMethods tables for a single
 * ShareFiles table, and reverses the swap on rollback. Up removes both foreign keys and their
 * indexes before any table is dropped. Down rebuilds the three tables first and adds indexes and
 * keys afterwards. Down creates empty tables, so rows removed by Up are not brought back.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialShareFileSchema2 : DbMigration
    {
        public override void Up()
        {
            // The keys must go first, because dropping a table that a foreign key still references
            // fails.
            DropForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks");
            DropForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs");
            DropIndex("dbo.MLTasks", new[] { "MLJob_ID" });
            DropIndex("dbo.DtoMethods", new[] { "MLTask_ID" });
            // ShareFiles has no foreign keys, so it does not depend on the drops around it; only
            // ID and Created are non-nullable.
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        FileName = c.String(),
                        Created = c.DateTime(nullable: false),
                        OriginalUrl = c.String(),
                        OriginalType = c.String(),
                        CurrentUrl = c.String(),
                        CurrentType = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // With the keys already gone, MLJobs can be dropped before MLTasks even though MLTasks
            // referenced it.
            DropTable("dbo.MLJobs");
            DropTable("dbo.MLTasks");
            DropTable("dbo.DtoMethods");
        }
        
        public override void Down()
        {
            // The link columns MLTask_ID and MLJob_ID are nullable Guids, so a row may have no
            // parent.
            CreateTable(
                "dbo.DtoMethods",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Year = c.String(nullable: false),
                        Action = c.String(nullable: false),
                        ParamsJson = c.String(),
                        MLTask_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MLTasks",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        School = c.String(nullable: false),
                        Max = c.Int(nullable: false),
                        Current = c.Int(nullable: false),
                        LastUpdate = c.DateTime(nullable: false),
                        Duration = c.Int(nullable: false),
                        MLJob_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MLJobs",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Xml = c.String(nullable: false),
                        Created = c.DateTime(nullable: false),
                        NumberTasks = c.Int(nullable: false),
                        CurrentTask = c.Int(nullable: false),
                        TaskIdentifier = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // Dropping ShareFiles also discards every row it holds.
            DropTable("dbo.ShareFiles");
            // Indexes and keys come last, because each key needs both of its tables to exist.
            CreateIndex("dbo.DtoMethods", "MLTask_ID");
            CreateIndex("dbo.MLTasks", "MLJob_ID");
            AddForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs", "ID");
            AddForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks", "ID");
        }
    }
}
