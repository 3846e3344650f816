using System.Data.Entity.Migrations;
using System.CodeDom.Compiler;
using System.Resources;
using System.Data.Entity.Infrastructure.Annotations;

namespace obvoTix.Service.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class InitialExam8 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            DropColumn("dbo.Exams", "WhitelistUrls");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Exams", "WhitelistUrls", c => c.String());
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201704261406148_InitialExam8"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(InitialExam8));
    }
}
