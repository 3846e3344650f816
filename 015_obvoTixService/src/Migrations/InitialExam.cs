/*
 * Applies a database schema step that creates the Exams and Users tables, each pointing at the
 * other through foreign keys, and drops ShareFiles; Down restores ShareFiles and removes both new
 * tables. The migration's identifier and target model come from the other half of this partial
 * class, which reads the target from an embedded resource. Up and Down must stay mirror images so
 * the schema can be stepped forward and back.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialExam : DbMigration
    {
        public override void Up()
        {
            // Both username columns are nullable strings capped at 128 characters so they can
            // reference Users.Username, whose primary key has the same length; each also gets an
            // index alongside its foreign key.
            CreateTable(
                "dbo.Exams",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Date = c.DateTime(nullable: false),
                        Grade = c.String(),
                        Subject = c.String(),
                        Subject_Official = c.String(),
                        Exam_Official = c.Boolean(nullable: false),
                        Substitude_Username = c.String(maxLength: 128),
                        Teacher_Username = c.String(maxLength: 128),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.Users", t => t.Substitude_Username)
                .ForeignKey("dbo.Users", t => t.Teacher_Username)
                .Index(t => t.Substitude_Username)
                .Index(t => t.Teacher_Username);
            
            // Exam_ID and Exam_ID1 are nullable, so a user row can exist with no linked exam; the
            // ID Guid column is stored, but the primary key is Username.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Username = c.String(nullable: false, maxLength: 128),
                        Origin = c.Int(nullable: false),
                        Role = c.Int(nullable: false),
                        Token = c.String(),
                        FirstName = c.String(),
                        FamilyName = c.String(),
                        Email = c.String(),
                        Photo = c.Boolean(nullable: false),
                        IsAdmin = c.Boolean(nullable: false),
                        IsDisabled = c.Boolean(nullable: false),
                        IsDeleted = c.Boolean(nullable: false),
                        LockReason = c.String(),
                        ExchangeMail = c.String(),
                        HomeMail = c.String(),
                        LastLogin = c.DateTime(nullable: false),
                        Password = c.String(),
                        SPOUserToken = c.String(),
                        RefreshDOMTime = c.Boolean(nullable: false),
                        SPOUserDriveQuotaTotal = c.Long(nullable: false),
                        SPOUserDriveQuotaUsed = c.Long(nullable: false),
                        ID = c.Guid(nullable: false),
                        Exam_ID = c.Guid(),
                        Exam_ID1 = c.Guid(),
                    })
                .PrimaryKey(t => t.Username)
                .ForeignKey("dbo.Exams", t => t.Exam_ID)
                .ForeignKey("dbo.Exams", t => t.Exam_ID1)
                .Index(t => t.Exam_ID)
                .Index(t => t.Exam_ID1);
            
            // Dropping ShareFiles discards its rows; Down recreates only the empty structure.
            DropTable("dbo.ShareFiles");
        }
        
        public override void Down()
        {
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Username = c.String(maxLength: 128),
                        Password = c.String(),
                        Date = c.DateTime(nullable: false),
                        SPOUserToken = c.String(),
                        ShareToken = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            // Every constraint between the two tables is removed first, because neither table can
            // be dropped while the other still references it.
            DropForeignKey("dbo.Exams", "Teacher_Username", "dbo.Users");
            DropForeignKey("dbo.Exams", "Substitude_Username", "dbo.Users");
            DropForeignKey("dbo.Users", "Exam_ID1", "dbo.Exams");
            DropForeignKey("dbo.Users", "Exam_ID", "dbo.Exams");
            // The indexes are dropped after the constraints they accompanied, and the tables go
            // last.
            DropIndex("dbo.Users", new[] { "Exam_ID1" });
            DropIndex("dbo.Users", new[] { "Exam_ID" });
            DropIndex("dbo.Exams", new[] { "Teacher_Username" });
            DropIndex("dbo.Exams", new[] { "Substitude_Username" });
            DropTable("dbo.Users");
            DropTable("dbo.Exams");
        }
    }
}
