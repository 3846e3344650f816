/*
 * Adds an optional Params string column to the DtoMethods table that Initial2 created.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class Initial7 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.DtoMethods", "Params", c => c.String());
        }
        
        public override void Down()
        {
            // Reverting loses stored Params values.
            DropColumn("dbo.DtoMethods", "Params");
        }
    }
}
