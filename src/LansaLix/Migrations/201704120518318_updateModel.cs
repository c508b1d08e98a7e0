/*
 * Adds a nullable string UserEmail column to dbo.Receipts in Up, and Down drops it, so the two are
 * exact inverses.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class updateModel : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Receipts", "UserEmail", c => c.String());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Receipts", "UserEmail");
        }
    }
}
