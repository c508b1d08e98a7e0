/*
 * Creates the dbo.APILogRecords table on Up and drops it on Down, so rolling back removes the
 * table along with every logged row.
 */
namespace LansaLix.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class CreateLogModel : DbMigration
    {
        public override void Up()
        {
            // APILogRecordId is a database-generated long and the only key column; of the rest,
            // only ResponseStatusCode is required.
            CreateTable(
                "dbo.APILogRecords",
                c => new
                    {
                        APILogRecordId = c.Long(nullable: false, identity: true),
                        TimeStamp = c.String(),
                        RequestString = c.String(),
                        ResponseString = c.String(),
                        RequestTime = c.DateTime(),
                        ResponseStatusCode = c.Int(nullable: false),
                    })
                .PrimaryKey(t => t.APILogRecordId);
            
        }
        
        public override void Down()
        {
            DropTable("dbo.APILogRecords");
        }
    }
}
