/*
 * An Entity Framework code configuration that adds nothing beyond the base defaults.
 */
using System.Data.Entity;

namespace MediaPortal.Database
{
    public class SQLServerDatabaseConfiguration : DbConfiguration
    {
        public SQLServerDatabaseConfiguration()
        {
        }
    }
}
