/*
 * Adds a nullable Date column to dbo.Items and removes it again on Down.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateItemModel : DbMigration
    {
        public override void Up()
        {
            // Existing rows get null here.
            AddColumn("dbo.Items", "Date", c => c.DateTime());
        }
        
        public override void Down()
        {
            DropColumn("dbo.Items", "Date");
        }
    }
}
