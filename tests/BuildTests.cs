/*
 * Checks the five database builds against the disk. The first test builds each database, compares
 * each stored disk path with the test folder joined to the expected file name, and looks up every
 * DbSet entity's Table name in sqlite_master. The second test puts a plain file where the database
 * folder should be, so builds must return false. The third checks that building, loading and a
 * queued change leave no .db3 file in the current directory.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.IO;
using System.Linq;

using MediaPortal.Database;
using MediaPortal.Fanart.Database;
using MediaPortal.Folder.Database;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;
using Xunit;

namespace Databases.Tests
{
  public class BuildTests : TestDatabase
  {
    [Fact]
    public void EachDatabaseIsBuiltOnDiskWithATableForEachOfItsEntities()
    {
      Assert.True(FanartDatabase.BuildDatabase());
      Assert.True(FolderDatabase.BuildDatabase());
      Assert.True(MusicDatabase.BuildDatabase());
      Assert.True(PictureDatabase.BuildDatabase());
      Assert.True(VideoDatabase.BuildDatabase());

      AssertTables(StorageHelper.FanartDatabaseDisk, "FanartHandler.db3", typeof(FanartDatabase));
      AssertTables(StorageHelper.FolderDatabaseDisk, "FolderDatabase3.db3", typeof(FolderDatabase));
      AssertTables(StorageHelper.MusicDatabaseDisk, "MusicDatabase.db3", typeof(MusicDatabase));
      AssertTables(StorageHelper.PictureDatabaseDisk, "PictureDatabase.db3", typeof(PictureDatabase));
      AssertTables(StorageHelper.VideoDatabaseDisk, "VideoDatabase.db3", typeof(VideoDatabase));
    }

    [Fact]
    public void ABuildThatCannotCreateItsFileReturnsFalse()
    {
      // A file sits where the database folder should be, so no database file can be created
      // beneath it, and each build must catch that and return false.
      string blocked = Path.Combine(Directory.CreateDirectory(Folder).FullName, "blocked");
      File.WriteAllText(blocked, "");
      Environment.SetEnvironmentVariable("MEDIAPORTAL_DATABASE_DIR", blocked);

      Assert.False(FanartDatabase.BuildDatabase());
      Assert.False(FolderDatabase.BuildDatabase());
    }

    [Fact]
    public void BuildLoadAndQueuedChangesLeaveNoFileInTheCurrentDirectory()
    {
      string start = Environment.CurrentDirectory;
      // Switches to an empty folder so that any database opened by a relative path would land here
      // and be caught by the check below.
      Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Folder, "current")).FullName;
      try
      {
        FanartDatabase.BuildDatabase();
        FolderDatabase.BuildDatabase();
        VideoDatabase.BuildDatabase();
        FanartDatabase.InitializeData(true);
        FolderDatabase.InitializeData(true);
        FanartDatabase.SetParam(new param { strParam = "Scraper", strValue = "on" });
        Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Add, new actor { idActor = 1, strActor = "Gena Rowlands" });
        Drain();

        Assert.Equal(new[] { "on" }, Read(StorageHelper.FanartDatabaseDisk, "SELECT strValue FROM param WHERE strParam = 'Scraper'"));
        Assert.Empty(Directory.GetFiles(Environment.CurrentDirectory, "*.db3"));
      }
      finally
      {
        Environment.CurrentDirectory = start;
      }
    }

    private void AssertTables(string pFile, string pName, Type pContext)
    {
      Assert.Equal(Path.Combine(Folder, pName), pFile);
      var tables = Read(pFile, "SELECT name FROM sqlite_master WHERE type = 'table'");
      // Collects the element type of each public DbSet<> property, which gives the entities the
      // context maps.
      var entities = pContext.GetProperties()
        .Where(p => p.PropertyType.IsGenericType && p.PropertyType.GetGenericTypeDefinition() == typeof(DbSet<>))
        .Select(p => p.PropertyType.GetGenericArguments()[0]).ToList();
      Assert.NotEmpty(entities);
      foreach (Type entity in entities)
      {
        // An entity without a Table attribute makes the cast yield null, so the test throws
        // instead of passing.
        Assert.Contains(((TableAttribute)Attribute.GetCustomAttribute(entity, typeof(TableAttribute))).Name, tables);
      }
    }
  }
}
