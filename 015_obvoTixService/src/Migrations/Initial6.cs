/*
 * Adds a required Title string column to MLTasks; Down drops it.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial6 : DbMigration
    {
        public override void Up()
        {
            // Not nullable, so each existing task row needs a value.
            AddColumn("dbo.MLTasks", "Title", c => c.String(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MLTasks", "Title");
        }
    }
}
