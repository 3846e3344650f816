/*
 * Removes the JobID column from MLTasks; Down restores it as a required Guid.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial3 : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.MLTasks", "JobID");
        }
        
        public override void Down()
        {
            // Earlier JobID values are not brought back.
            AddColumn("dbo.MLTasks", "JobID", c => c.Guid(nullable: false));
        }
    }
}
