/*
 * Makes no schema change; applying or reverting only updates the migration history.
 */
using System.Data.Entity.Migrations;

namespace obvoTix.Service.Migrations
{
    public partial class Initial8 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
