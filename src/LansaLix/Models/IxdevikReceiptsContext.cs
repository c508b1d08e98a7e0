/*
 * An Entity Framework 6 context with one DbSet for each entity table, seven in all.
 */
using System.Data.Entity;

namespace LansaLix.Models
{
    public class IxdevikReceiptsContext : DbContext
    {
        /// <summary>
        /// With the name= form, EF requires a connection string of that name in the config file and
        /// throws if it is absent.
        /// </summary>
        public IxdevikReceiptsContext() : base("name=IxdevikReceiptsContext")
        {
        }

        public DbSet<User> Users { get; set; }
        public DbSet<Receipt> Receipts { get; set; }
        public DbSet<Item> Items { get; set; }
        public DbSet<Image> Images { get; set; }
        public DbSet<SharedUserPermission> SharedUserPermissions { get; set; }
        public DbSet<DeletedItem> DeletedItems { get; set; }
        public DbSet<APILogRecord> APILogRecords { get; set; }
    }
}
