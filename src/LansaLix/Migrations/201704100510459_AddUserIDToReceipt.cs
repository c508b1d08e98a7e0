namespace LansaLix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public sealed partial class AddUserIDToReceipt : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
