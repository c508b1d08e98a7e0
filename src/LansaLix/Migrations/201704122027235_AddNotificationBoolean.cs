/*
 * Adds a required boolean NotifyBeforeWarrantyExpireDay column to dbo.Users; Down removes it, and
 * any stored values are lost with it.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddNotificationBoolean : DbMigration
    {
        public override void Up()
        {
            AddColumn("dbo.Users", "NotifyBeforeWarrantyExpireDay", c => c.Boolean(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "NotifyBeforeWarrantyExpireDay");
        }
    }
}
