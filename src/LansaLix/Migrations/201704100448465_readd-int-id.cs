/*
 * Adds an auto-numbered integer UserID column to dbo.Users; Down drops it.
 */
namespace LansaLix.Migrations
{
    using System.Data.Entity.Migrations;
    using System.Data.SqlClient;

    public partial class readdintid : DbMigration
    {
        public override void Up()
        {
            // Being an identity, the column is filled for existing rows without a default.
            AddColumn("dbo.Users", "UserID", c => c.Int(nullable: false, identity: true));
        }
        
        public override void Down()
        {
            DropColumn("dbo.Users", "UserID");
        }
    }
}
