namespace obvoTix.Service.Migrations 
{
    using System.Data.Entity.Migrations; 
    using System.Data.Entity.Migrations.Infrastructure; 
    using System.Resources; 
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("EntityFramework.Migrations", "6.1.3-40302")] public sealed class InitialExam1 : DbMigration, IMigrationMetadata 
    { 
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
        
        string IMigrationMetadata.Id
        {
            get { return "201612210834546_InitialExam1"; }
        }
        
        string IMigrationMetadata.Source
        {
            get { return null; }
        }
        
        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
        private readonly ResourceManager Resources = new ResourceManager(typeof(InitialExam1));
    }
}
