/*
 * Migrates the database schema so that Exams no longer references Users through foreign keys. Up
 * switches Exams to plain string Teacher and Substitude columns and an Enabled flag, then drops
 * the Users table. Down rebuilds Users and restores the old key columns, indexes and constraints.
 * Each direction orders its steps so that nothing is removed while a constraint or index still
 * depends on it, and nothing is linked before it exists.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialExam3 : DbMigration
    {
        /// <summary>
        /// Steps run in dependency order: foreign keys, then their indexes, then columns, then the
        /// Users table.
        /// </summary>
        public override void Up()
        {
            // Users references Exams through two columns and Exams references Users through two,
            // so all four constraints must go before either side's columns or table can be
            // dropped.
            DropForeignKey("dbo.Users", "Exam_ID", "dbo.Exams");
            DropForeignKey("dbo.Users", "Exam_ID1", "dbo.Exams");
            DropForeignKey("dbo.Exams", "Substitude_Username", "dbo.Users");
            DropForeignKey("dbo.Exams", "Teacher_Username", "dbo.Users");
            // Indexes on the key columns are removed before the columns themselves.
            DropIndex("dbo.Exams", new[] { "Substitude_Username" });
            DropIndex("dbo.Exams", new[] { "Teacher_Username" });
            DropIndex("dbo.Users", new[] { "Exam_ID" });
            DropIndex("dbo.Users", new[] { "Exam_ID1" });
            // The new Teacher and Substitude columns are unbounded strings with no key, unlike the
            // 128-length key columns they replace.
            AddColumn("dbo.Exams", "Teacher", c => c.String());
            AddColumn("dbo.Exams", "Substitude", c => c.String());
            AddColumn("dbo.Exams", "Enabled", c => c.Boolean(nullable: false));
            // IsActive is dropped and Enabled is added as a separate column; nothing in this step
            // copies values between them.
            DropColumn("dbo.Exams", "IsActive");
            DropColumn("dbo.Exams", "Substitude_Username");
            DropColumn("dbo.Exams", "Teacher_Username");
            // Dropped last, once no constraint on either table still points at it.
            DropTable("dbo.Users");
        }
        
        /// <summary>
        /// Runs Up's steps in reverse: the table and columns first, then indexes, then the
        /// constraints that link them.
        /// </summary>
        public override void Down()
        {
            // Username is the primary key, with a length of 128 to match the Exams columns that
            // reference it. The Discriminator column follows Entity Framework's
            // table-per-hierarchy convention for storing several entity types in one table.
            CreateTable(
                "dbo.Users",
                c => new
                    {
                        Username = c.String(nullable: false, maxLength: 128),
                        Admin = c.Int(nullable: false),
                        Script = c.Int(nullable: false),
                        Guid = c.String(),
                        Password = c.String(),
                        PasswordEnc = c.String(),
                        Firstname = c.String(),
                        Surname = c.String(),
                        Enabled = c.Boolean(),
                        LdapEmail = c.Boolean(),
                        ChangedPassword = c.Boolean(),
                        Notified = c.Boolean(),
                        School = c.String(),
                        Email = c.String(),
                        Note = c.String(),
                        LastAction = c.DateTime(nullable: false),
                        Class = c.String(),
                        Type = c.String(),
                        IsTemp = c.Boolean(),
                        AutoCreated = c.String(),
                        Discriminator = c.String(nullable: false, maxLength: 128),
                        Exam_ID = c.Guid(),
                        Exam_ID1 = c.Guid(),
                    })
                .PrimaryKey(t => t.Username);
            
            // Restored as 128-length strings so they can carry foreign keys to Users.Username.
            AddColumn("dbo.Exams", "Teacher_Username", c => c.String(maxLength: 128));
            AddColumn("dbo.Exams", "Substitude_Username", c => c.String(maxLength: 128));
            AddColumn("dbo.Exams", "IsActive", c => c.Boolean(nullable: false));
            DropColumn("dbo.Exams", "Enabled");
            DropColumn("dbo.Exams", "Substitude");
            DropColumn("dbo.Exams", "Teacher");
            CreateIndex("dbo.Users", "Exam_ID1");
            CreateIndex("dbo.Users", "Exam_ID");
            CreateIndex("dbo.Exams", "Teacher_Username");
            CreateIndex("dbo.Exams", "Substitude_Username");
            // Added last, after both tables, all key columns and their indexes exist again.
            AddForeignKey("dbo.Exams", "Teacher_Username", "dbo.Users", "Username");
            AddForeignKey("dbo.Exams", "Substitude_Username", "dbo.Users", "Username");
            AddForeignKey("dbo.Users", "Exam_ID1", "dbo.Exams", "ID");
            AddForeignKey("dbo.Users", "Exam_ID", "dbo.Exams", "ID");
        }
    }
}
