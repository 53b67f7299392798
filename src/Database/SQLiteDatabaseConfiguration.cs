/*
 * Entity Framework code configuration that wires in SQLite. It registers the ADO.NET and EF6
 * provider factories. It reads the non-public static Instance of the EF6 provider services through
 * reflection and registers it under the "System.Data.SQLite" name. It also turns off the database
 * initializers for the five database contexts.
 */
using System;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;
using System.Reflection;

using MediaPortal.Fanart.Database;
using MediaPortal.Folder.Database;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;

namespace MediaPortal.Database
{
    public class SQLiteDatabaseConfiguration : DbConfiguration
    {
        public SQLiteDatabaseConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);

            var type = Type.GetType("System.Data.SQLite.EF6.SQLiteProviderServices, System.Data.SQLite.EF6");
            // The field is non-public, so reflection is the only route to it; if the type or the
            // field can't be resolved, one of these lookups yields null and the constructor
            // throws.
            var sqliteEfProviderServicesField = type.GetField("Instance", BindingFlags.NonPublic | BindingFlags.Static);
            var sqliteEfProviderServicesInstance = sqliteEfProviderServicesField.GetValue(null);
            SetProviderServices("System.Data.SQLite", (System.Data.Entity.Core.Common.DbProviderServices)sqliteEfProviderServicesInstance);

            // Each context builds its own file with BuildDatabase(): no initializer creates one from the relative connection string.
            SetDatabaseInitializer<FanartDatabase>(null);
            SetDatabaseInitializer<FolderDatabase>(null);
            SetDatabaseInitializer<MusicDatabase>(null);
            SetDatabaseInitializer<PictureDatabase>(null);
            SetDatabaseInitializer<VideoDatabase>(null);
        }
    }
}
