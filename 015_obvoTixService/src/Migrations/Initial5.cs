/*
 * Adds a required integer Status column to MLTasks; Down removes it.
 */
namespace obvoTix.Service.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class Initial5 : DbMigration
    {
        public override void Up()
        {
            // Not nullable, so each existing task row must get a value.
            AddColumn("dbo.MLTasks", "Status", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.MLTasks", "Status");
        }
    }
}
