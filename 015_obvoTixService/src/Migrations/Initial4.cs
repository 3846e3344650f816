/*
 * Adds an optional Item string column to MLJobs, and Down drops it again.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial4 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MLJobs", "Item", c => c.String());
        }
        
        public override void Down()
        {
            // Dropping loses any stored Item values.
            DropColumn("dbo.MLJobs", "Item");
        }
    }
}
