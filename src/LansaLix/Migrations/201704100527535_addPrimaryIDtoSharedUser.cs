/*
 * Adds a required integer PrimaryUserID column to dbo.SharedUserPermissions on upgrade and drops
 * it again on downgrade.
 */
namespace LansaLix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class addPrimaryIDtoSharedUser : DbMigration
    {
        public override void Up()
        {
            // Non-nullable, so rows already in the table must get a value when the column is
            // added.
            AddColumn("dbo.SharedUserPermissions", "PrimaryUserID", c => c.Int(nullable: false));
        }
        
        public override void Down()
        {
            DropColumn("dbo.SharedUserPermissions", "PrimaryUserID");
        }
    }
}
