using System.Data.Entity.Migrations;
using System.CodeDom.Compiler;
using System.Resources;
using System.Data.Entity.Infrastructure.Annotations;

namespace obvoTix.Service.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class InitialExam10 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.Exams", "WhitelistUrlsAsStrings", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Exams", "WhitelistUrlsAsStrings");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201704261444322_InitialExam10"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(InitialExam10));
    }
}
