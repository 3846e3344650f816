/*
 * Entity Framework migration that adds an ExamLogs table keyed by its own Guid, and whose Down
 * drops that table again.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialExam6 : DbMigration
    {
        public override void Up()
        {
            // ExamID holds a Guid, but no foreign key or index to Exams is declared; Completed is
            // non-nullable, so every row must supply it.
            CreateTable(
                "dbo.ExamLogs",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        ExamID = c.Guid(nullable: false),
                        Type = c.String(),
                        Message = c.String(),
                        Created = c.DateTime(nullable: false),
                        Completed = c.DateTime(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.ExamLogs");
        }
    }
}
