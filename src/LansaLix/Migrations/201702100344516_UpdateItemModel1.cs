/*
 * Replaces the Date column of dbo.Items with DatePurchased; nothing copies the old values, so they
 * are lost either way.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateItemModel1 : DbMigration
    {
        public override void Up()
        {
            // Adding comes before dropping, and Down keeps that order.
            AddColumn("dbo.Items", "DatePurchased", c => c.DateTime());
            DropColumn("dbo.Items", "Date");
        }
        
        public override void Down()
        {
            AddColumn("dbo.Items", "Date", c => c.DateTime());
            DropColumn("dbo.Items", "DatePurchased");
        }
    }
}
