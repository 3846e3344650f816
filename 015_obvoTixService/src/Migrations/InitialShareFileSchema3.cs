/*
 * Replaces the Exams table with a new ShareFiles table when applied, and recreates Exams while
 * removing ShareFiles when rolled back.
 */
namespace obvoTix.Service.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class InitialShareFileSchema3 : DbMigration
    {
        public override void Up()
        {
            // Only ID, TimeStamp, Thumbprint and Active are non-nullable; Thumbprint is an integer
            // here, unlike the text Thumbprint column that Down gives Exams.
            CreateTable(
                "dbo.ShareFiles",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        TimeStamp = c.DateTime(nullable: false),
                        UserName = c.String(),
                        Thumbprint = c.Int(nullable: false),
                        FilePath = c.String(),
                        FileName = c.String(),
                        ShareName = c.String(),
                        Server = c.String(),
                        Active = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);

            // Dropping Exams discards its rows; Down rebuilds the table's structure but not its
            // data.
            DropTable("dbo.Exams");
        }
        
        public override void Down()
        {
            // Recreates Exams keyed by a non-nullable Guid ID, with the three columns that
            // InitialExam4 adds among its columns.
            CreateTable(
                "dbo.Exams",
                c => new
                    {
                        ID = c.Guid(nullable: false),
                        TimeStamp = c.DateTime(nullable: false),
                        UserName = c.String(),
                        Thumbprint = c.String(),
                        Participants = c.String(),
                        LogonAccounts = c.String(),
                        WhitelistUrls = c.String(),
                        SupervisorPassword = c.String(),
                        UnlockPassword = c.String(),
                        ReservedPassword = c.String(),
                        Active = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ID);
            
            // Down undoes Up's steps in reverse order.
            DropTable("dbo.ShareFiles");
        }
    }
}
