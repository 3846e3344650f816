/*
 * Adds three nullable text columns to the Exams table and removes them again on rollback; the
 * migration framework runs Up when applying this migration and Down when reverting it.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialExam4 : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Exams", "Participants", c => c.String());
            AddColumn("dbo.Exams", "LogonAccounts", c => c.String());
            AddColumn("dbo.Exams", "WhitelistUrls", c => c.String());
        }
        
        /// <summary>
        /// Columns are dropped in the reverse of the order Up adds them.
        /// </summary>
        public override void Down()
        {
            DropColumn("dbo.Exams", "WhitelistUrls");
            DropColumn("dbo.Exams", "LogonAccounts");
            DropColumn("dbo.Exams", "Participants");
        }
    }
}
