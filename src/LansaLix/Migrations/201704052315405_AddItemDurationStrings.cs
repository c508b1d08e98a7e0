/*
 * Applies no schema change in either direction; Up and Down are empty.
 */
namespace LansaLix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class AddItemDurationStrings : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
