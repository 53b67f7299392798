using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

namespace MediaPortal.Database
{
    public class SQLiteDatabaseConfiguration : DbConfiguration
    {
        public SQLiteDatabaseConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", (SQLiteFactory)SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", (SQLiteProviderFactory)SQLiteProviderFactory.Instance);

            var type = Type.GetType("System.Data.SQLite.EF6.SQLiteProviderServices, System.Data.SQLite.EF6");
            var sqliteEfProviderServicesProperty = type.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static);
            var sqliteEfProviderServicesInstance = sqliteEfProviderServicesProperty.GetValue(null);
            SetProviderServices("System.Data.SQLite", (System.Data.Entity.Core.Common.DbProviderServices)sqliteEfProviderServicesInstance);
        }
    }
}
