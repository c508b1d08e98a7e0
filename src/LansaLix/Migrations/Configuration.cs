using System.Data.Entity.Migrations;
using LansaLix.Models;

namespace LansaLix.Migrations
{

    internal sealed class Configuration : DbMigrationsConfiguration<IxdevikReceiptsContext>
    {
        public Configuration()
        {
            // Model changes can be applied to the database without an explicit migration class.
            AutomaticMigrationsEnabled = true;
        }

        /// <summary>
        /// Nothing is seeded, so a new database starts empty.
        /// </summary>
        protected override void Seed(LansaLix.Models.IxdevikReceiptsContext context)
        {
            //  This method will be called after migrating to the latest version.

            //  You can use the DbSet<T>.AddOrUpdate() helper extension method 
            //  to avoid creating duplicate seed data.
        }
    }
}
