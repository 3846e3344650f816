/*
 * Entity Framework migration that swaps one table for another: Up adds an Exams table keyed by a
 * Guid and removes ShareFiles, and Down undoes both steps in reverse order. Down rebuilds
 * ShareFiles empty, so rows lost when Up dropped it do not come back.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialExam5 : DbMigration
    {
        public override void Up()
        {
            // Only ID, Created and Grade are non-nullable; every other column is a nullable string
            // of unbounded length, including Started and Completed, so the database does not type
            // them as dates.
            CreateTable(
                "dbo.Exams",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Created = c.DateTime(nullable: false),
                        Subject = c.String(),
                        ExamID = c.String(),
                        SkoID = c.String(),
                        StudentID = c.String(),
                        VersionStart = c.String(),
                        VersionEnd = c.String(),
                        Status = c.String(),
                        Started = c.String(),
                        Completed = c.String(),
                        Grade = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            DropTable("dbo.ShareFiles");
        }
        
        public override void Down()
        {
            // Recreates ShareFiles with the column set it had before Up ran, where Kind is the
            // only non-nullable integer.
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Created = c.DateTime(nullable: false),
                        Subject = c.String(),
                        Kind = c.Int(nullable: false),
                        ExamID = c.String(),
                        SkoID = c.String(),
                        AuthorID = c.String(),
                        ClassID = c.String(),
                    })
                .PrimaryKey(t => t.ID);
            
            DropTable("dbo.Exams");
        }
    }
}
