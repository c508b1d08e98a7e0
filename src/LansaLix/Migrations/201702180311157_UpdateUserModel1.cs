/*
 * Adds an optional PrimaryUserEmail column to dbo.Users and drops it on Down.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateUserModel1 : DbMigration
    {
        public override void Up()
        {
            // The 100-character limit matches the email columns of dbo.SharedUserPermissions.
            AddColumn("dbo.Users", "PrimaryUserEmail", c => c.String(maxLength: 100));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "PrimaryUserEmail");
        }
    }
}
