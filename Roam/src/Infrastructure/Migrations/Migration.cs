/*
 * Row for one recorded migration, keyed by version, with name and applied time as text.
 */
using SQLite;

namespace Roam.Infrastructure.Migrations
{
    public class Migration
    {
        [PrimaryKey]
        public long Version { get; set; }
        public string Name { get; set; }
        public string Applied { get; set; }
    }
}
