/*
 * Both Up and Down are empty, so running this step alters nothing.
 */
namespace LansaLix.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class UpdateUserModel2 : DbMigration
    {
        public override void Up()
        {
        }
        
        public override void Down()
        {
        }
    }
}
