/*
 * Creates dbo.SharedUserPermissions, a table of email pairs, and drops it again on Down.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddSharedUserTable : DbMigration
    {
        public override void Up()
        {
            // The two-column key stops the same pair being stored twice; both emails are required
            // and capped at 100 characters.
            CreateTable(
                "dbo.SharedUserPermissions",
                c => new
                    {
                        PrimaryUserEmail = c.String(nullable: false, maxLength: 100),
                        SecondaryUserEmail = c.String(nullable: false, maxLength: 100),
                    })
                .PrimaryKey(t => new { t.PrimaryUserEmail, t.SecondaryUserEmail });
            
        }
        
        public override void Down()
        {
            DropTable("dbo.SharedUserPermissions");
        }
    }
}
