/*
 * Moves user identity from email to an integer ID. Up rekeys Users on UserID and rekeys
 * SharedUserPermissions on PrimaryUserID plus SharedUserEmail. It also turns Receipts.UserEmail
 * into an integer UserID with a cascading foreign key. Down undoes these steps in mirrored order,
 * restoring the email-based keys.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class UpdateUserPrimaryKey : DbMigration
    {
        public override void Up()
        {
            // The foreign key and index must go before the column they cover is renamed and
            // retyped.
            DropForeignKey("dbo.Receipts", "UserEmail", "dbo.Users");
            DropIndex("dbo.Receipts", new[] { "UserEmail" });
            // Dropping the existing UserID first frees the name for the rename below.
            DropColumn("dbo.Receipts", "UserID");
            RenameColumn(table: "dbo.Receipts", name: "UserEmail", newName: "UserID");
            DropPrimaryKey("dbo.Users");
            DropPrimaryKey("dbo.SharedUserPermissions");
            AddColumn("dbo.Users", "PrimaryUserID", c => c.Int(nullable: false));
            // Values already in the column must convert to int, or this alter fails.
            AlterColumn("dbo.Receipts", "UserID", c => c.Int(nullable: false));
            AlterColumn("dbo.Users", "Email", c => c.String(maxLength: 100));
            AddPrimaryKey("dbo.Users", "UserID");
            AddPrimaryKey("dbo.SharedUserPermissions", new[] { "PrimaryUserID", "SharedUserEmail" });
            CreateIndex("dbo.Receipts", "UserID");
            // With cascadeDelete, deleting a user also deletes that user's receipts.
            AddForeignKey("dbo.Receipts", "UserID", "dbo.Users", "UserID", cascadeDelete: true);
            // The old email key columns go last, once no key uses them.
            DropColumn("dbo.Users", "PrimaryUserEmail");
            DropColumn("dbo.SharedUserPermissions", "PrimaryUserEmail");
        }
        
        public override void Down()
        {
            // Added as non-nullable because it rejoins the composite key restored below.
            AddColumn("dbo.SharedUserPermissions", "PrimaryUserEmail", c => c.String(nullable: false, maxLength: 100));
            AddColumn("dbo.Users", "PrimaryUserEmail", c => c.String(maxLength: 100));
            DropForeignKey("dbo.Receipts", "UserID", "dbo.Users");
            DropIndex("dbo.Receipts", new[] { "UserID" });
            DropPrimaryKey("dbo.SharedUserPermissions");
            DropPrimaryKey("dbo.Users");
            AlterColumn("dbo.Users", "Email", c => c.String(nullable: false, maxLength: 100));
            AlterColumn("dbo.Receipts", "UserID", c => c.String(maxLength: 100));
            DropColumn("dbo.Users", "PrimaryUserID");
            AddPrimaryKey("dbo.SharedUserPermissions", new[] { "PrimaryUserEmail", "SharedUserEmail" });
            AddPrimaryKey("dbo.Users", "Email");
            RenameColumn(table: "dbo.Receipts", name: "UserID", newName: "UserEmail");
            // Re-added only after the rename above has freed the UserID name.
            AddColumn("dbo.Receipts", "UserID", c => c.Int(nullable: false));
            CreateIndex("dbo.Receipts", "UserEmail");
            AddForeignKey("dbo.Receipts", "UserEmail", "dbo.Users", "Email");
        }
    }
}
