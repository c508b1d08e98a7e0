/*
 * Undoes the earlier UserEmail addition: Up drops dbo.Receipts.UserEmail and Down re-adds it as a
 * nullable string.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class updateModelAgain : DbMigration
    {
        public override void Up()
        {
            DropColumn("dbo.Receipts", "UserEmail");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Receipts", "UserEmail", c => c.String());
        }
    }
}
