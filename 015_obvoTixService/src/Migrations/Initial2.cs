/*
 * Adds the DtoMethods table, whose rows each hold a required Method and Dll string and may point
 * to one MLTasks row through MLTask_ID.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial2 : DbMigration
    {
        public override void Up()
        {
            // MLTask_ID is nullable, so a row may have no task; the index serves the foreign key.
            CreateTable(
                "dbo.DtoMethods",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        Method = c.String(nullable: false),
                        Dll = c.String(nullable: false),
                        MLTask_ID = c.Guid(),
                    })
                .PrimaryKey(t => t.ID)
                .ForeignKey("dbo.MLTasks", t => t.MLTask_ID)
                .Index(t => t.MLTask_ID);
            
        }
        
        public override void Down()
        {
            // Reverses Up in the opposite order.
            DropForeignKey("dbo.DtoMethods", "MLTask_ID", "dbo.MLTasks");
            DropIndex("dbo.DtoMethods", new[] { "MLTask_ID" });
            DropTable("dbo.DtoMethods");
        }
    }
}
