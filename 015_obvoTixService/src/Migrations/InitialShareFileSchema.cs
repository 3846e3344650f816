/*
 * Moves the database schema from a set of three linked tables to two new ones. Up removes
 * DtoMethods, MLTasks and MLJobs and creates ShareFiles plus Users, where Users points at
 * ShareFiles. Down rebuilds the old tables with their keys and removes the new ones. Each method
 * orders its steps so that constraints are gone before the tables they tie together are dropped,
 * and are added only once both ends exist.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialShareFileSchema : DbMigration
    {
        public override void Up()
        {
            // Foreign keys are dropped child-first before any DropTable below, since a table still
            // referenced by a constraint cannot be removed.
            DropForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks");
            DropForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs");
            DropIndex("dbo.MLTasks", new[] { "MLJob_ID" });
            DropIndex("dbo.DtoMethods", new[] { "MLTask_ID" });
            // ShareFiles is created before Users because the Users foreign key added further down
            // needs its target table to exist.
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        UploadId = c.String(),
                        Date = c.DateTime(nullable: false),
                        Source = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // Username is the primary key, so its length is capped at 128. ShareFile_ID is a
            // nullable Guid, so a user may have no share file. Because the key is only on
            // Username, several users may point at the same share file; the index on ShareFile_ID
            // serves lookups from that side.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Username = c.String(nullable: false, maxLength: 128),
                        DownloadLimit = c.Int(nullable: false),
                        AccessTimeOut = c.Int(nullable: false),
                        ServiceId = c.String(),
                        Path = c.String(),
                        MachineName = c.String(),
                        EmailAddressNotification = c.String(),
                        DateOfDay = c.DateTime(nullable: false),
                        DayIterator = c.String(),
                        AllowUpload = c.Boolean(nullable: false),
                        AllowDownload = c.Boolean(nullable: false),
                        EnforceTwoFactorAutenthification = c.Boolean(nullable: false),
                        NotificationHookUrl = c.String(),
                        Token = c.String(nullable: false, maxLength: 128),
                        ShareFile_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.Username)
                .ForeignKey("dbo.ShareFiles", t => t.ShareFile_ID)
                .Index(t => t.ShareFile_ID);
            
            // Once their keys and indexes are gone, these three tables can be dropped in any
            // order.
            DropTable("dbo.MLJobs");
            DropTable("dbo.MLTasks");
            DropTable("dbo.DtoMethods");
        }
        
        public override void Down()
        {
            // The old tables are recreated without foreign keys at first. The links between them
            // are added only at the end, once all three exist.
            CreateTable(
                "dbo.DtoMethods",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Accept = c.String(nullable: false),
                        ContentType = c.String(nullable: false),
                        RequestContentType = c.String(),
                        MLTask_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MLTasks",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        URL = c.String(nullable: false),
                        ActionType = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        Date = c.DateTime(nullable: false),
                        TryCount = c.Int(nullable: false),
                        MLJob_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID);
            
            CreateTable(
                "dbo.MLJobs",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Created = c.DateTime(nullable: false),
                        JobType = c.Int(nullable: false),
                        Status = c.Int(nullable: false),
                        SerializedObject = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // Users holds the only constraint into ShareFiles, so that key and its index are
            // removed first. Then both tables can be dropped.
            DropForeignKey("dbo.Users", "ShareFile_ID", "dbo.ShareFiles");
            DropIndex("dbo.Users", new[] { "ShareFile_ID" });
            DropTable("dbo.Users");
            DropTable("dbo.ShareFiles");
            // Indexes and foreign keys are restored last, parent links first. MLTasks to MLJobs
            // and DtoMethods to MLTasks both reference ID columns that already exist by this
            // point.
            CreateIndex("dbo.DtoMethods", "MLTask_ID");
            CreateIndex("dbo.MLTasks", "MLJob_ID");
            AddForeignKey("dbo.MLTasks", "MLJob_ID", "dbo.MLJobs", "ID");
            AddForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks", "ID");
        }
    }
}
