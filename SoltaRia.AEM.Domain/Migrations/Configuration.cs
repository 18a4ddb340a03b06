/*
 * Migration settings for BookLibraryEntities. Automatic migrations are off, so only explicit
 * migration classes change the schema, and Seed adds nothing.
 */
namespace SoltaRia.AEM.Domain.Migrations
{
    using System.Data.Entity;
    using System.Data.Entity.Migrations;

    internal sealed class Configuration : DbMigrationsConfiguration<BookLibraryEntities>
    {
        public Configuration()
        {
            AutomaticMigrationsEnabled = false;
        }

        protected override void Seed(BookLibraryEntities context)
        {
        }
    }
}
