/*
 * A migration that creates the DeletedItems table with an identity integer key, non-Unicode string
 * columns of at most 50 or 100 characters, nullable date columns and two required flags; Down
 * drops the table again.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class AddDeletedItems : DbMigration
    {
        public override void Up()
        {
            // unicode: false makes the strings non-Unicode columns, and ItemName is the only
            // column allowed 100 characters.
            CreateTable(
                "dbo.DeletedItems",
                c => new
                    {
                        ItemId = c.Int(nullable: false, identity: true),
                        ItemName = c.String(maxLength: 100, unicode: false),
                        ItemDescription = c.String(maxLength: 50, unicode: false),
                        ItemPrice = c.String(maxLength: 50, unicode: false),
                        ItemModelNumber = c.String(maxLength: 50, unicode: false),
                        PurchaseDate = c.DateTime(precision: 0),
                        ReceiptImageName = c.String(maxLength: 50, unicode: false),
                        ReceiptImageUpdatedAt = c.DateTime(precision: 0),
                        ItemImageName = c.String(maxLength: 50, unicode: false),
                        ItemImageUpdatedAt = c.DateTime(precision: 0),
                        ItemRMA = c.String(maxLength: 50, unicode: false),
                        DeviceCreatedAt = c.DateTime(precision: 0),
                        ItemDeleted = c.Boolean(nullable: false),
                        ItemDeleteSent = c.Boolean(nullable: false),
                    })
                .PrimaryKey(t => t.ItemId, clustered: true);
            
        }
        
        public override void Down()
        {
            // Dropping the table removes all stored deleted-item rows, so rolling back loses that
            // data.
            DropTable("dbo.DeletedItems");
        }
    }
}
