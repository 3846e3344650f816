using System.Data.Entity.Migrations;
using System.CodeDom.Compiler;
using System.Resources;
using System.Data.Entity.Infrastructure.Annotations;

namespace obvoTix.Service.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class InitialExam7 : DbMigration, System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata
    {
        public override void Up()
        {
            AddColumn("dbo.ExamLogs", "UserAction", c => c.Int(nullable: false));
            AddColumn("dbo.ExamLogs", "Timestamp", c => c.DateTime(nullable: false));
            DropColumn("dbo.ExamLogs", "Logon");
            DropColumn("dbo.ExamLogs", "Logoff");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ExamLogs", "Logoff", c => c.DateTime(nullable: false));
            AddColumn("dbo.ExamLogs", "Logon", c => c.DateTime(nullable: false));
            DropColumn("dbo.ExamLogs", "Timestamp");
            DropColumn("dbo.ExamLogs", "UserAction");
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Id
        {
            get { return "201704071407057_InitialExam7"; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string System.Data.Entity.Migrations.Infrastructure.IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }

        readonly ResourceManager Resources = new ResourceManager(typeof(InitialExam7));
    }
}
