/*
 * Up swaps the Users table, which points at ShareFiles by a foreign key, for two free-text columns
 * on ShareFiles. Down undoes this by rebuilding the table, its index and its key, then dropping
 * those columns. Each direction removes dependent objects before the thing they depend on.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialShareFileSchema1 : DbMigration
    {
        public override void Up()
        {
            // The key and its index go first, so the table is already unlinked when it is dropped
            // at the end.
            DropForeignKey("dbo.Users", "ShareFile_ID", "dbo.ShareFiles");
            DropIndex("dbo.Users", new[] { "ShareFile_ID" });
            AddColumn("dbo.ShareFiles", "Users", c => c.String());
            AddColumn("dbo.ShareFiles", "Files", c => c.String());
            // Every row in dbo.Users is lost here, and Down recreates the table empty.
            DropTable("dbo.Users");
        }
        
        public override void Down()
        {
            // The table must exist before the index and foreign key below, which both use its
            // ShareFile_ID column.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Username = c.String(nullable: false, maxLength: 128),
                        DriveSize = c.Int(nullable: false),
                        CurrentDriveSizeInMb = c.Int(nullable: false),
                        FirstName = c.String(),
                        LastName = c.String(),
                        Phone = c.String(),
                        Mobile = c.String(),
                        Company = c.String(),
                        Department = c.String(),
                        Alert_admin = c.Boolean(),
                        Failed_login_try = c.Boolean(),
                        Change_password = c.Boolean(),
                        Account_locked = c.Boolean(),
                        SCNr = c.String(),
                        ApiKey = c.String(),
                        ApiURL = c.String(),
                        Timestamp = c.DateTime(nullable: false),
                        Password_quality = c.String(),
                        PasswordSalt = c.String(),
                        Deleted = c.Boolean(),
                        Password = c.String(),
                        Email = c.String(nullable: false, maxLength: 128),
                        ShareFile_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.Username);
            
            // Any text held in these two columns is discarded on rollback.
            DropColumn("dbo.ShareFiles", "Files");
            DropColumn("dbo.ShareFiles", "Users");
            CreateIndex("dbo.Users", "ShareFile_ID");
            // ShareFile_ID is a nullable Guid, so a user row may still have no ShareFile.
            AddForeignKey("dbo.Users", "ShareFile_ID", "dbo.ShareFiles", "ID");
        }
    }
}
