/*
 * Runs DataLoadClearDown.Process twice against files under the test Folder. The first run needs no
 * setup and is checked only for which files exist and which tables they hold. Before the second
 * run, rows go into all four databases through the queue and free pages are left in each file. The
 * second run sets DoCleardown, and the test checks that every free list is back to zero while each
 * stored row survives, except the Folder path whose directory does not exist.
 */
using System.IO;
using System.Linq;

using MediaPortal.Database;
using MediaPortal.Folder.Database;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;
using Xunit;

namespace Databases.Tests
{
  /// <summary>
  /// DataLoadClearDown.Process builds the Picture and Music databases and, when asked, clears down and vacuums four of them.
  /// </summary>
  public class DataLoadClearDownTests : TestDatabase
  {
    [Fact]
    public void ProcessBuildsPictureAndMusicAndItsClearDownVacuumsFourDatabasesKeepingTheirRows()
    {
      DataLoadClearDown.Process();
      Assert.Equal(Path.Combine(Folder, "PictureDatabase.db3"), StorageHelper.PictureDatabaseDisk);
      Assert.Equal(Path.Combine(Folder, "MusicDatabase.db3"), StorageHelper.MusicDatabaseDisk);
      Assert.Contains("camera", Read(StorageHelper.PictureDatabaseDisk, "SELECT name FROM sqlite_master"));
      Assert.Contains("album", Read(StorageHelper.MusicDatabaseDisk, "SELECT name FROM sqlite_master"));

      // as a caller does: Video and Folder built, and the Folder caches (that its clear-down works on) loaded
      VideoDatabase.BuildDatabase();
      FolderDatabase.BuildDatabase();
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Add, new actor { idActor = 1, strActor = "Peter Falk" });
      Enqueue(ClientDatabase.PictureDatabase, Entity.Camera, Transaction.Add, new camera { idCamera = 1, strCamera = "Leica" });
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Add, new album { idAlbum = 1, strAlbum = "Blue", strPath = "/music/blue" });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblPath, Transaction.Add, new tblPath { idPath = 1, strPath = Folder });
      // This path under the test folder is never created on disk, so the clear-down drops it. Its
      // 200000-character setting, deleted with it, gives the Folder file pages to reclaim, so
      // Folder needs no scratch table below.
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblPath, Transaction.Add, new tblPath { idPath = 2, strPath = Path.Combine(Folder, "gone") });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Add, new tblSetting { idSetting = 1, idPath = 1, tagName = "view", tagValue = "list" });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Add, new tblSetting { idSetting = 2, idPath = 2, tagName = "view", tagValue = new string('x', 200000) });
      Drain();
      // Runs after Drain so the loaded caches hold both queued paths and both settings.
      FolderDatabase.InitializeData(true);
      string[] files = { StorageHelper.VideoDatabaseDisk, StorageHelper.PictureDatabaseDisk, StorageHelper.MusicDatabaseDisk };
      foreach (string file in files)
      {
        // Creating a table, filling it with a 200000-byte zeroblob and dropping it leaves its
        // pages on the free list. That makes freelist_count nonzero before the clear-down, so a
        // zero afterwards can only come from a vacuum.
        Read(file, "CREATE TABLE scratch (data blob)");
        Read(file, "INSERT INTO scratch VALUES (zeroblob(200000))");
        Read(file, "DROP TABLE scratch");
        Assert.NotEqual("0", Read(file, "PRAGMA freelist_count").Single());
      }

      // DoCleardown is static, so it is switched off again straight away so it does not leak into
      // other tests that call Process.
      DataLoadClearDown.DoCleardown = true;
      DataLoadClearDown.Process();
      DataLoadClearDown.DoCleardown = false;
      // The clear-down's deletes and vacuums go through the queue, so they are drained before the
      // files are read.
      Drain();

      foreach (string file in files.Append(StorageHelper.FolderDatabaseDisk))
      {
        Assert.Equal("0", Read(file, "PRAGMA freelist_count").Single());
      }
      Assert.Equal(new[] { "Peter Falk" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT strActor FROM actor"));
      Assert.Equal(new[] { "Leica" }, Read(StorageHelper.PictureDatabaseDisk, "SELECT strCamera FROM camera"));
      Assert.Equal(new[] { "Blue" }, Read(StorageHelper.MusicDatabaseDisk, "SELECT strAlbum FROM album"));
      // Only the path whose folder exists is kept, and with it only its own "list" setting.
      Assert.Equal(new[] { Folder }, Read(StorageHelper.FolderDatabaseDisk, "SELECT strPath FROM tblPath"));
      Assert.Equal(new[] { "1:list" }, Read(StorageHelper.FolderDatabaseDisk, "SELECT idPath || ':' || tagValue FROM tblSetting"));
    }
  }
}
