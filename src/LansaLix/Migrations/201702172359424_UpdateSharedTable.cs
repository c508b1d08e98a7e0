/*
 * Swaps the second key column of dbo.SharedUserPermissions from SecondaryUserEmail to
 * SharedUserEmail; no values are copied between them.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateSharedTable : DbMigration
    {
        public override void Up()
        {
            // The old key has to go before its column can be dropped, and the new key needs
            // SharedUserEmail to exist first.
            DropPrimaryKey("dbo.SharedUserPermissions");
            AddColumn("dbo.SharedUserPermissions", "SharedUserEmail", c => c.String(nullable: false, maxLength: 100));
            AddPrimaryKey("dbo.SharedUserPermissions", new[] { "PrimaryUserEmail", "SharedUserEmail" });
            DropColumn("dbo.SharedUserPermissions", "SecondaryUserEmail");
        }
        
        public override void Down()
        {
            AddColumn("dbo.SharedUserPermissions", "SecondaryUserEmail", c => c.String(nullable: false, maxLength: 100));
            // Down runs the mirror order: key dropped before SharedUserEmail goes, old key rebuilt
            // once SecondaryUserEmail is back.
            DropPrimaryKey("dbo.SharedUserPermissions");
            DropColumn("dbo.SharedUserPermissions", "SharedUserEmail");
            AddPrimaryKey("dbo.SharedUserPermissions", new[] { "PrimaryUserEmail", "SecondaryUserEmail" });
        }
    }
}
