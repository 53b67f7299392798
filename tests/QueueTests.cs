/*
 * Feeds DataManager's queue directly through Enqueue with a client database, an entity, a
 * transaction and a row, drains it, then reads the file with SQL. Each test builds only the
 * databases it writes to. The add, update and delete tests show which fields an update or delete
 * finds its row by for each entity. The other tests cover foreign keys given by name, repeated
 * adds, thumb blacklist deletes and a queued vacuum.
 */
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
  /// <summary>
  /// Changes handed to DataManager's queue reach the database files.
  /// </summary>
  public class QueueTests : TestDatabase
  {
    [Fact]
    public void FanartParamsAreAddedUpdatedAndDeleted()
    {
      FanartDatabase.BuildDatabase();
      Enqueue(ClientDatabase.FanartDatabase, Entity.Param, Transaction.Add, new param { strParam = "Version", strValue = "1.0" });
      Enqueue(ClientDatabase.FanartDatabase, Entity.Param, Transaction.Add, new param { strParam = "DBUpgrade", strValue = "2026-01-01" });
      // The update rewrites Version and the delete removes DBUpgrade by name, leaving one row.
      Enqueue(ClientDatabase.FanartDatabase, Entity.Param, Transaction.Update, new param { strParam = "Version", strValue = "2.0" });
      Enqueue(ClientDatabase.FanartDatabase, Entity.Param, Transaction.Delete, new param { strParam = "DBUpgrade" });
      Drain();

      Assert.Equal(new[] { "Version=2.0" }, Read(StorageHelper.FanartDatabaseDisk, "SELECT strParam || '=' || strValue FROM param"));
    }

    [Fact]
    public void FolderSettingsAreAddedUpdatedAndDeleted()
    {
      FolderDatabase.BuildDatabase();
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Add, new tblSetting { idSetting = 1, idPath = 1, tagName = "view", tagValue = "list" });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Add, new tblSetting { idSetting = 2, idPath = 1, tagName = "sort", tagValue = "name" });
      // Update and delete carry no idSetting and find their rows by idPath and tag name. "VIEW"
      // matches "view" without case, and the stored name keeps its case.
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Update, new tblSetting { idPath = 1, tagName = "VIEW", tagValue = "icons" });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Delete, new tblSetting { idPath = 1, tagName = "sort" });
      Drain();

      Assert.Equal(new[] { "view=icons" }, Read(StorageHelper.FolderDatabaseDisk, "SELECT tagName || '=' || tagValue FROM tblSetting"));
    }

    [Fact]
    public void MusicAlbumsAreAddedUpdatedAndDeleted()
    {
      MusicDatabase.BuildDatabase();
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Add, new album { idAlbum = 1, strAlbum = "Blue", strPath = "/music/blue", iYear = 1971 });
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Add, new album { idAlbum = 2, strAlbum = "Court and Spark", strPath = "/music/court", iYear = 1974 });
      // The lower-case name still finds the album, the stored name keeps its capital, and only the
      // year changes to 1972.
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Update, new album { strAlbum = "blue", strPath = "/music/blue", iYear = 1972 });
      // The delete names its album by title and path and gives no idAlbum.
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Delete, new album { strAlbum = "Court and Spark", strPath = "/music/court" });
      Drain();

      Assert.Equal(new[] { "Blue:1972" }, Read(StorageHelper.MusicDatabaseDisk, "SELECT strAlbum || ':' || iYear FROM album"));
    }

    [Fact]
    public void PictureExifDataIsAddedUpdatedAndDeleted()
    {
      PictureDatabase.BuildDatabase();
      Enqueue(ClientDatabase.PictureDatabase, Entity.ExifData, Transaction.Add, new exifdata { idPicture = 1, idCamera = 1 });
      Enqueue(ClientDatabase.PictureDatabase, Entity.ExifData, Transaction.Add, new exifdata { idPicture = 2, idCamera = 1 });
      // ExifData rows are found by idPicture, so picture 1's camera becomes 5.
      Enqueue(ClientDatabase.PictureDatabase, Entity.ExifData, Transaction.Update, new exifdata { idPicture = 1, idCamera = 5 });
      Enqueue(ClientDatabase.PictureDatabase, Entity.ExifData, Transaction.Delete, new exifdata { idPicture = 2 });
      Drain();

      Assert.Equal(new[] { "1:5" }, Read(StorageHelper.PictureDatabaseDisk, "SELECT idPicture || ':' || idCamera FROM exifdata"));
    }

    [Fact]
    public void VideoActorsAreAddedUpdatedAndDeleted()
    {
      VideoDatabase.BuildDatabase();
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Add, new actor { idActor = 1, strActor = "Gena Rowlands" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Add, new actor { idActor = 2, strActor = "Peter Falk" });
      // Actor rows are found by idActor for both the update and the delete.
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Update, new actor { idActor = 1, strActor = "Gena Rowlands Cassavetes" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Delete, new actor { idActor = 2 });
      Drain();

      Assert.Equal(new[] { "1:Gena Rowlands Cassavetes" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT idActor || ':' || strActor FROM actor"));
    }

    [Fact]
    public void ForeignKeyNamesAreResolvedToTheIdsOfTheRowsTheyName()
    {
      VideoDatabase.BuildDatabase();
      FolderDatabase.BuildDatabase();
      Enqueue(ClientDatabase.VideoDatabase, Entity.Actor, Transaction.Add, new actor { idActor = 7, strActor = "Ben Gazzara" });
      // The trailing argument names the parent row instead of giving its id. The upper-case actor
      // name resolves to actor 7, the filename resolves to movie 4, and the same holds for track 5
      // below. The lower-case path resolves to folder path 3.
      Enqueue(ClientDatabase.VideoDatabase, Entity.ActorInfo, Transaction.Add, new actorinfo { placeofbirth = "New York" }, "BEN GAZZARA");
      Enqueue(ClientDatabase.VideoDatabase, Entity.Movie, Transaction.Add, new movie { idMovie = 4, strFilename = "/films/husbands.avi" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.Genre, Transaction.Add, new genre { idGenre = 9, strGenre = "Drama" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.MovieGenre, Transaction.Add, new moviegenre { idGenre = 9 }, "/films/husbands.avi");
      MusicDatabase.BuildDatabase();
      Enqueue(ClientDatabase.MusicDatabase, Entity.Track, Transaction.Add, new track { idTrack = 5, idAlbum = 1, strFilename = "/music/blue/01.flac", strTrack = "All I Want" });
      Enqueue(ClientDatabase.MusicDatabase, Entity.TrackArtistRole, Transaction.Add, new trackartistrole { idTrackArtistRole = 1, idArtistRole = 2 }, "/music/blue/01.flac");
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblPath, Transaction.Add, new tblPath { idPath = 3, strPath = @"C:\Films" });
      Enqueue(ClientDatabase.FolderDatabase, Entity.TblSetting, Transaction.Add, new tblSetting { idSetting = 1, tagName = "view", tagValue = "list" }, @"c:\films");
      Drain();

      Assert.Equal(new[] { "7:New York" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT idActor || ':' || placeofbirth FROM actorinfo"));
      Assert.Equal(new[] { "4:9" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT idMovie || ':' || idGenre FROM moviegenre"));
      Assert.Equal(new[] { "5:2" }, Read(StorageHelper.MusicDatabaseDisk, "SELECT idTrack || ':' || idArtistRole FROM trackartistrole"));
      Assert.Equal(new[] { "3:view" }, Read(StorageHelper.FolderDatabaseDisk, "SELECT idPath || ':' || tagName FROM tblSetting"));
    }

    [Fact]
    public void ASecondAddWithTheSameNaturalKeyWritesNoSecondRow()
    {
      VideoDatabase.BuildDatabase();
      // The thumb blacklist cache is static and may hold entries from other tests; clearing it
      // lets Single below count only this test's adds.
      VideoDatabase.videoThumbBListList.Clear();
      Enqueue(ClientDatabase.VideoDatabase, Entity.Genre, Transaction.Add, new genre { idGenre = 1, strGenre = "Drama" });
      // A genre name that differs only in case counts as the same genre, so only the first add,
      // with id 1, reaches the file.
      Enqueue(ClientDatabase.VideoDatabase, Entity.Genre, Transaction.Add, new genre { idGenre = 2, strGenre = "DRAMA" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.VideoThumbBList, Transaction.Add, new videothumbblist { strPath = "/films/a.avi" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.VideoThumbBList, Transaction.Add, new videothumbblist { strPath = "/films/a.avi" });
      Drain();

      Assert.Equal(new[] { "1:Drama" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT idGenre || ':' || strGenre FROM genre"));
      Assert.Equal(new[] { "/films/a.avi" }, Read(StorageHelper.VideoDatabaseDisk, "SELECT strPath FROM videothumbblist"));
      Assert.Single(VideoDatabase.videoThumbBListList);
    }

    [Fact]
    public void AThumbBlacklistDeleteAddsNoAbsentPathAndTakesAStoredOneFromTheFileAndTheCache()
    {
      VideoDatabase.BuildDatabase();
      VideoDatabase.videoThumbBListList.Clear();
      Enqueue(ClientDatabase.VideoDatabase, Entity.VideoThumbBList, Transaction.Add, new videothumbblist { strPath = "/films/a.avi" });
      // Deleting a path that was never added neither fails nor adds it. The later delete removes
      // the stored path from the file and the cache.
      Enqueue(ClientDatabase.VideoDatabase, Entity.VideoThumbBList, Transaction.Delete, new videothumbblist { strPath = "/films/never-added.jpg" });
      Enqueue(ClientDatabase.VideoDatabase, Entity.VideoThumbBList, Transaction.Delete, new videothumbblist { strPath = "/films/a.avi" });
      Drain();

      Assert.Empty(Read(StorageHelper.VideoDatabaseDisk, "SELECT strPath FROM videothumbblist"));
      Assert.Empty(VideoDatabase.videoThumbBListList);
    }

    [Fact]
    public void AQueuedVacuumFreesTheDeletedPagesAndKeepsTheRows()
    {
      MusicDatabase.BuildDatabase();
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Add, new album { idAlbum = 1, strAlbum = "Blue", strPath = "/music/blue" });
      // A 200000-character review deleted again leaves freed pages, which the nonzero
      // freelist_count below confirms.
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Add, new album { idAlbum = 2, strAlbum = "Hejira", strPath = "/music/hejira", strReview = new string('x', 200000) });
      Enqueue(ClientDatabase.MusicDatabase, Entity.Album, Transaction.Delete, new album { strAlbum = "Hejira" });
      Drain();
      Assert.NotEqual("0", Read(StorageHelper.MusicDatabaseDisk, "PRAGMA freelist_count").Single());

      // VacuumDatabase takes the database as its enum value cast to int and queues a vacuum, so
      // Drain is needed before the count drops to zero.
      DatabaseMethods.VacuumDatabase((int)ClientDatabase.MusicDatabase);
      Drain();

      Assert.Equal("0", Read(StorageHelper.MusicDatabaseDisk, "PRAGMA freelist_count").Single());
      Assert.Equal(new[] { "Blue" }, Read(StorageHelper.MusicDatabaseDisk, "SELECT strAlbum FROM album"));
    }
  }
}
