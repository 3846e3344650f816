/*
 * Adds non-nullable RunCount and LastRunTime columns to MLTasks; Down drops them again in reverse
 * order.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial1 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.MLTasks", "RunCount", c => c.Int(nullable: false));
            AddColumn("dbo.MLTasks", "LastRunTime", c => c.DateTime(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MLTasks", "LastRunTime");
            DropColumn("dbo.MLTasks", "RunCount");
        }
    }
}
