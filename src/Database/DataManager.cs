/*
 * Serializes changes to the fanart, folder, music, picture and video SQLite databases through one
 * shared queue. Producers call EnQueueData, which adds a TypeQueue item and signals an event.
 * DeQueueData waits on that event, drains the queue and passes each item to ProcessData, which
 * sends vacuum requests to ProcessVacuum and routes everything else by Database and then Entity to
 * a per-entity handler. Each handler shown first probes the database file for a lock, then opens a
 * new EF context from the matching Connect method, finds an existing row and deletes, updates or
 * adds it according to Transaction before saving. The queue, the wake-up event, the abort flag and
 * the context fields are all static and shared by every caller.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using MediaPortal.Fanart.Database;
using MediaPortal.Folder.Database;
using MediaPortal.GUI.Library;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;
using IOException = System.IO.IOException;
using IOFile = System.IO.File;
using IOStream = System.IO.Stream;

namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    /// <summary>
    /// HRESULT values that IsFileLocked compares against. Only an IOException carrying one of these
    /// two codes counts as a lock; the single-attempt TryOpen rethrows every other IOException.
    /// </summary>
    private const uint HRFileLocked = 0x80070020;
    private const uint HRPortionOfFileLocked = 0x80070021;

    #region Database Queue variables

    public static int _getMediaInfoThreadNumber = 0;
    public static int _getDatabaseQueueThreadNumber = 0;
    public static Thread _getDatabaseQueueThread = null;
    /// <summary>
    /// Read by ProcessData before each item. Once it is true, DeQueueData still dequeues but each
    /// item is returned from unprocessed, so the pending queue is emptied with no database work.
    /// </summary>
    public static bool _getDatabaseQueueThreadAbort = false;

    /// <summary>
    /// Auto-reset: one Set releases a single WaitOne and then resets. Several EnQueueData calls
    /// made before the consumer wakes collapse into one signal, which is why DeQueueData drains the
    /// whole queue after each wake instead of taking one item.
    /// </summary>
    private static readonly AutoResetEvent dataAvailableSignal = new AutoResetEvent(false);
    /// <summary>
    /// FIFO shared by all producers and the consumer loop. With a single DeQueueData loop, items
    /// are processed in the order they were enqueued. It is public and reassignable, and Dispose
    /// sets it to null.
    /// </summary>
    public static ConcurrentQueue<TypeQueue> dataQueue = new ConcurrentQueue<TypeQueue>();

    #endregion

    /// <summary>
    /// Shared context slots. Every handler assigns a freshly connected context here in its using
    /// statement, and that context is disposed when the block ends, so between handler calls these
    /// fields refer to disposed contexts.
    /// </summary>
    private static FanartDatabase fanartDatabase;
    private static FolderDatabase folderDatabase;
    private static MusicDatabase musicDatabase;
    private static PictureDatabase pictureDatabase;
    private static VideoDatabase videoDatabase;

    #region Standard Destructor

    /// <summary>
    /// Only clears the static queue and forces a full collection that waits for finalizers. It does
    /// not stop or wake DeQueueData and does not touch the context fields. The null check makes a
    /// second call do nothing.
    /// </summary>
    public void Dispose()
    {
      if (dataQueue != null)
      {
        dataQueue = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
    }

    #endregion


    /// <summary>
    /// Used to override database connect method and make global updates to all database connect strings.
    /// </summary>
    /// <returns></returns>
    public static FanartDatabase ConnectFanart()
    {
      // No exception handling here, unlike ConnectVideo: a failure while constructing or
      // configuring the context propagates to the caller.
      FanartDatabase databaseFanart = new FanartDatabase();

      // Replaces the connection string the context was built with, so every query through this
      // instance targets the file named by StorageHelper. Journal Mode=off and Synchronous=off
      // make SQLite skip the rollback journal and not wait for writes to reach disk. Cache
      // Size=10000 with Page Size=4096 comes to 40,960,000 bytes when the cache is counted in
      // pages. The other Connect methods use the same string with their own file.
      databaseFanart.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.FanartDatabase);
      databaseFanart.Database.CommandTimeout = 900;  // 15 minute timeout for certain SQLite statements

      return databaseFanart;
    }

    /// <summary>
    /// Used to override database connect method and make global updates to all database connect strings.
    /// </summary>
    /// <returns></returns>
    public static FolderDatabase ConnectFolder()
    {
      FolderDatabase databaseFolder = new FolderDatabase();

      databaseFolder.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.FolderDatabase);
      databaseFolder.Database.CommandTimeout = 900;  // 15 minute timeout for certain SQLite statements

      return databaseFolder;
    }

    /// <summary>
    /// Used to override database connect method and make global updates to all database connect strings.
    /// </summary>
    /// <returns></returns>
    public static MusicDatabase ConnectMusic()
    {
      MusicDatabase databaseMusic = new MusicDatabase();

      databaseMusic.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.MusicDatabase);
      databaseMusic.Database.CommandTimeout = 900;  // 15 minute timeout for certain SQLite statements

      return databaseMusic;
    }

    /// <summary>
    /// Used to override database connect method and make global updates to all database connect strings.
    /// </summary>
    /// <returns></returns>
    public static PictureDatabase ConnectPicture()
    {
      PictureDatabase databasePicture = new PictureDatabase();

      databasePicture.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.PictureDatabase);
      databasePicture.Database.CommandTimeout = 900;  // 15 minute timeout for certain SQLite statements

      return databasePicture;
    }

    /// <summary>
    /// Used to override database connect method and make global updates to all database connect strings.
    /// Also sets SQLite pragma setting
    /// </summary>
    /// <returns>VideoDatabase - instance of connnected database object</returns>
    /// <remarks>Parameters: None</remarks>
    /// <example>
    /// <code>
    /// // Instantiate the Video Database object and connect to database
    /// VideoDatabase videoDatabase = DataManager.ConnectVideo()
    /// </code>
    /// </example>
    /// <seealso cref="MediaPortal.Video.Database.VideoDatabase">VideoDatabase</seealso>
    public static VideoDatabase ConnectVideo()
    {
      // Starts as null, so if the constructor throws, null is returned. If only the configuration
      // step throws, the constructed context comes back with its original connection string.
      // Either way the error is logged, not rethrown. In ProcessActor a null here makes the query
      // throw a NullReferenceException, which its catch logs and turns into a null result.
      VideoDatabase databaseVideo = null;
      try
      {
        databaseVideo = new VideoDatabase();

        databaseVideo.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.VideoDatabase);
        databaseVideo.Database.CommandTimeout = 900;  // 15 minute timeout for certain SQLite statements
      }
      catch (Exception e)
      {
        Log.Error("ConnectVideo: exception err:{0} inner exception: {1} stack: {2}", e.Message, e.InnerException, e.StackTrace);
      }

      return databaseVideo;
    }

    /// <summary>
    /// Separates a file held by another handle from other IO failures, such as a missing file,
    /// whose HRESULT matches neither constant.
    /// </summary>
    private static bool IsFileLocked(IOException ioException)
    {
      // GetHRForException returns an int. The cast to uint is needed because both constants lie
      // above int.MaxValue, so the same codes would read as negative ints without it.
      uint errorCode = (uint)Marshal.GetHRForException(ioException);

      return errorCode == HRFileLocked || errorCode == HRPortionOfFileLocked;
    }

    /// <summary>
    /// Retries the single-attempt overload in a tight loop, without sleeping, until DateTime.Now
    /// passes the deadline. A zero or negative timeout never enters the loop and reports failure at
    /// once. An IOException that is not a lock, or any other exception, escapes on the first
    /// attempt and is not retried. On success the caller owns and must close the stream.
    /// </summary>
    private static bool TryOpen(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare,
                                TimeSpan timeout, out IOStream stream)
    {
      var endtime = DateTime.Now + timeout;
      while (DateTime.Now < endtime)
      {
        if (TryOpen(path, fileMode, fileAccess, fileShare, out stream))
          return true;
      }

      stream = null;

      return false;
    }

    /// <summary>
    /// Makes one open attempt. It returns true with an open stream, or false with null when the
    /// file is locked, and rethrows other IO errors unchanged.
    /// </summary>
    private static bool TryOpen(string path, FileMode fileMode, FileAccess fileAccess, FileShare fileShare, out IOStream stream)
    {
      try
      {
        stream = IOFile.Open(path, fileMode, fileAccess, fileShare);
        return true;
      }
      catch (IOException ex)
      {
        // A bare throw keeps the original stack trace, so the handler's log shows where the open
        // really failed.
        if (!IsFileLocked(ex))
          throw;

        stream = null;

        return false;
      }
    }

    /// <summary>
    /// Reports the database as locked when its disk file cannot be opened read-write within one
    /// second. The stream is closed in finally, so the probe never keeps the file open, and a false
    /// result only describes the moment of the check. A missing file raises FileNotFoundException,
    /// which carries no lock code and so escapes to the handler's catch.
    /// </summary>
    private static bool IsDbLocked(int pDatabase)
    {
      bool isDbLocked = false;

      // if locked, == null
      TimeSpan timeout = TimeSpan.FromSeconds(1);
      IOStream stream = null;
      string databaseFile = null;
      try
      {
        // A value matching none of these cases leaves databaseFile null. IOFile.Open then throws
        // ArgumentNullException, which leaves this method and lands in the calling handler's
        // catch.
        switch (pDatabase)
        {
          case (int)ClientDatabase.FanartDatabase:
            {
              databaseFile = StorageHelper.FanartDatabaseDisk;
              break;
            }
          case (int)ClientDatabase.FolderDatabase:
            {
              databaseFile = StorageHelper.FolderDatabaseDisk;
              break;
            }
          case (int)ClientDatabase.MusicDatabase:
            {
              databaseFile = StorageHelper.MusicDatabaseDisk;
              break;
            }
          case (int)ClientDatabase.PictureDatabase:
            {
              databaseFile = StorageHelper.PictureDatabaseDisk;
              break;
            }
          case (int)ClientDatabase.VideoDatabase:
            {
              databaseFile = StorageHelper.VideoDatabaseDisk;
              break;
            }
        }

        // FileShare.ReadWrite means that another reader or writer alone does not count as a lock.
        // The open fails only when another handle refuses that sharing or a region of the file is
        // locked.
        if (!TryOpen(databaseFile, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, timeout, out stream))
          isDbLocked = true;

      }
      finally
      {
        if (stream != null)
          stream.Close();
      }
      return isDbLocked;
    }


    #region Database Queue Functions

    /// <summary>
    /// ConcurrentQueue.Count is only a snapshot, so the consumer may empty the queue right after
    /// this returns true.
    /// </summary>
    public static bool HasDataInQueue()
    {
      Boolean hasData = false;

      Log.Debug("DatabaseQueue: HasDataInQueue: start dataQueue.Count: {0}", dataQueue.Count);

      // if datatQueue contains any data, return true
      if (dataQueue.Count > 0)
      {
        hasData = true;
      }
      Log.Debug("DatabaseQueue: return hasData: {0}", hasData);
      return hasData;
    }

    /// <summary>
    /// Consumer loop that never returns, so whichever thread calls it stays here. It sleeps until
    /// EnQueueData signals, then processes items until the queue reads empty. There is no exception
    /// handling in the loop, so an exception thrown out of ProcessData leaves this method.
    /// </summary>
    public static void DeQueueData()
    {
      while (true)
      {
        dataAvailableSignal.WaitOne();
        // IsEmpty is read again on every pass, so items added during the drain are handled in this
        // same wake. Their Set calls can still cause one later wake that finds the queue empty and
        // simply waits again.
        while (!dataQueue.IsEmpty)
        {
          TypeQueue item;
          // TryDequeue fails only if another consumer took the item after the IsEmpty check. In
          // that case nothing is processed and the loop checks again.
          if (dataQueue.TryDequeue(out item))
            ProcessData(item);
        }
      }
    }

    /// <summary>
    /// Enqueue comes before Set so that a consumer released by the signal is sure to find this
    /// item. ConcurrentQueue and AutoResetEvent both accept concurrent callers, so any number of
    /// producers may call this at once.
    /// </summary>
    public static void EnQueueData(TypeQueue pQueueItem)
    {
      dataQueue.Enqueue(pQueueItem);
      dataAvailableSignal.Set();
    }

    /// <summary>
    /// Dispatches one dequeued item. The handlers' return values are discarded here, and a Database
    /// or Entity value with no matching case is dropped without any log entry.
    /// </summary>
    static void ProcessData(TypeQueue pQueueItem)
    {
      if (_getDatabaseQueueThreadAbort)
      {
        Log.Debug("GetMediaInfoThread: finished with _getMediaInfoThreadAbort signal.");
        return;
      }

      // Vacuum is tested before the database switch, so a vacuum item goes to ProcessVacuum
      // whatever its Entity. The whole item, including Database, is passed on.
      if (pQueueItem.Transaction == (int)Transaction.Vacuum)
      {
        ProcessVacuum(pQueueItem);
        return;
      }

      // Database chooses the group and Entity chooses the handler within it. An Entity is honoured
      // only under a Database whose case lists it; for example, Entity.Actor sent with
      // FanartDatabase matches nothing and is dropped.
      switch (pQueueItem.Database)
      {
        case (int)ClientDatabase.FanartDatabase:
          switch (pQueueItem.Entity)
          {
            case (int)Entity.Image:
              ProcessImage(pQueueItem);
              break;

            case (int)Entity.Category:
              ProcessCategory(pQueueItem);
              break;

            case (int)Entity.Dimension:
              ProcessDimension(pQueueItem);
              break;

            case (int)Entity.Media:
              ProcessMedia(pQueueItem);
              break;

            case (int)Entity.MovieCollectionFanart:
              ProcessMovieCollectionFanart(pQueueItem);
              break;

            case (int)Entity.Param:
              ProcessParam(pQueueItem);
              break;

            case (int)Entity.Blacklist:
              ProcessBlacklist(pQueueItem);
              break;

            case (int)Entity.Provider:
              ProcessProvider(pQueueItem);
              break;

            case (int)Entity.Ratio:
              ProcessRatio(pQueueItem);
              break;

            case (int)Entity.RecordLabel:
              ProcessRecordLabel(pQueueItem);
              break;

            case (int)Entity.RecordLabelAlbum:
              ProcessRecordLabelAlbum(pQueueItem);
              break;
          }
          break;

        case (int)ClientDatabase.FolderDatabase:
          switch (pQueueItem.Entity)
          {
            case (int)Entity.TblPath:
              ProcessTblPath(pQueueItem);
              break;

            case (int)Entity.TblSetting:
              ProcessTblSetting(pQueueItem);
              break;
          }
          break;

        case (int)ClientDatabase.MusicDatabase:
          switch (pQueueItem.Entity)
          {
            case (int)Entity.Album:
              ProcessAlbum(pQueueItem);
              break;

            case (int)Entity.AlbumArtistRole:
              ProcessAlbumArtistRole(pQueueItem);
              break;

            case (int)Entity.AlbumArtistRoleStyle:
              ProcessAlbumArtistRoleStyle(pQueueItem);
              break;

            case (int)Entity.AlbumArtistRoleTone:
              ProcessAlbumArtistRoleTone(pQueueItem);
              break;

            case (int)Entity.AlbumGenre:
              ProcessAlbumGenre(pQueueItem);
              break;

            case (int)Entity.AlbumInfo:
              ProcessAlbumMBInfo(pQueueItem);
              break;

            case (int)Entity.Artist:
              ProcessArtist(pQueueItem);
              break;

            case (int)Entity.ArtistInfo:
              ProcessArtistInfo(pQueueItem);
              break;

            case (int)Entity.ArtistInstument:
              ProcessArtistInstrument(pQueueItem);
              break;

            case (int)Entity.ArtistRole:
              ProcessArtistRole(pQueueItem);
              break;

            case (int)Entity.Composer:
              ProcessComposer(pQueueItem);
              break;

            case (int)Entity.GenreMusic:
              ProcessGenreMusic(pQueueItem);
              break;

            case (int)Entity.Instrument:
              ProcessInstrument(pQueueItem);
              break;

            case (int)Entity.LastFMUser:
              ProcessLastFMUser(pQueueItem);
              break;

            case (int)Entity.RoleMusic:
              ProcessRoleMusic(pQueueItem);
              break;

            case (int)Entity.Style:
              ProcessStyle(pQueueItem);
              break;

            case (int)Entity.Tone:
              ProcessTone(pQueueItem);
              break;

            case (int)Entity.Track:
              ProcessTrack(pQueueItem);
              break;

            case (int)Entity.TrackArtistRole:
              ProcessTrackArtistRole(pQueueItem);
              break;

            case (int)Entity.TrackArtistRoleStyle:
              ProcessTrackArtistRoleStyle(pQueueItem);
              break;

            case (int)Entity.TrackArtistRoleTone:
              ProcessTrackArtistRoleTone(pQueueItem);
              break;

            case (int)Entity.TrackComposer:
              ProcessTrackComposer(pQueueItem);
              break;
          }
          break;


        case (int)ClientDatabase.PictureDatabase:
          switch (pQueueItem.Entity)
          {
            case (int)Entity.Author:
              ProcessAuthor(pQueueItem);
              break;

            case (int)Entity.Byline:
              ProcessByline(pQueueItem);
              break;

            case (int)Entity.Camera:
              ProcessCamera(pQueueItem);
              break;

            case (int)Entity.City:
              ProcessCity(pQueueItem);
              break;

            case (int)Entity.Copyright:
              ProcessCopyright(pQueueItem);
              break;

            case (int)Entity.CopyrightNotice:
              ProcessCopyrightNotice(pQueueItem);
              break;

            case (int)Entity.Country:
              ProcessCountry(pQueueItem);
              break;

            case (int)Entity.ExifData:
              ProcessExifData(pQueueItem);
              break;

            case (int)Entity.ExposureCompensation:
              ProcessExposureCompensation(pQueueItem);
              break;

            case (int)Entity.ExposureMode:
              ProcessExposureMode(pQueueItem);
              break;

            case (int)Entity.ExposureProgram:
              ProcessExposureProgram(pQueueItem);
              break;

            case (int)Entity.ExposureTime:
              ProcessExposureTime(pQueueItem);
              break;

            case (int)Entity.Flash:
              ProcessFlash(pQueueItem);
              break;

            case (int)Entity.FocalLength:
              ProcessFocalLength(pQueueItem);
              break;

            case (int)Entity.FocalLength35mm:
              ProcessFocalLength35mm(pQueueItem);
              break;

            case (int)Entity.FStop:
              ProcessFStop(pQueueItem);
              break;

            case (int)Entity.GPSLocation:
              ProcessGPSLocation(pQueueItem);
              break;

            case (int)Entity.ISO:
              ProcessISO(pQueueItem);
              break;

            case (int)Entity.Keyword:
              ProcessKeyword(pQueueItem);
              break;

            case (int)Entity.KeywordPicture:
              ProcessKeywordPicture(pQueueItem);
              break;

            case (int)Entity.Lens:
              ProcessLens(pQueueItem);
              break;

            case (int)Entity.MeteringMode:
              ProcessMeteringMode(pQueueItem);
              break;

            case (int)Entity.Orientation:
              ProcessOrientation(pQueueItem);
              break;

            case (int)Entity.Picture:
              ProcessPicture(pQueueItem);
              break;

            case (int)Entity.SceneCaptureType:
              ProcessSceneCaptureType(pQueueItem);
              break;

            case (int)Entity.SceneType:
              ProcessSceneType(pQueueItem);
              break;

            case (int)Entity.SensingMethod:
              ProcessSensingMethod(pQueueItem);
              break;

            case (int)Entity.ShutterSpeed:
              ProcessShutterSpeed(pQueueItem);
              break;

            case (int)Entity.Software:
              ProcessSoftware(pQueueItem);
              break;

            case (int)Entity.State:
              ProcessState(pQueueItem);
              break;

            case (int)Entity.SubLocation:
              ProcessSubLocation(pQueueItem);
              break;

            case (int)Entity.UserComment:
              ProcessUserComment(pQueueItem);
              break;

            case (int)Entity.WhiteBalance:
              ProcessWhiteBalance(pQueueItem);
              break;
          }
          break;

        case (int)ClientDatabase.VideoDatabase:
          switch (pQueueItem.Entity)
          {
            case (int)Entity.Actor:
              ProcessActor(pQueueItem);
              break;

            case (int)Entity.ActorInfo:
              ProcessActorInfo(pQueueItem);
              break;

            case (int)Entity.ActorRole:
              ProcessActorRole(pQueueItem);
              break;

            case (int)Entity.Bookmark:
              ProcessBookmark(pQueueItem);
              break;

            case (int)Entity.Collection:
              ProcessCollection(pQueueItem);
              break;

            // Country is also listed under PictureDatabase. Both route to the same ProcessCountry
            // with the unchanged item, so only the item's Database field distinguishes the two.
            case (int)Entity.Country:
              ProcessCountry(pQueueItem);
              break;

            case (int)Entity.Genre:
              ProcessGenre(pQueueItem);
              break;

            case (int)Entity.Language:
              ProcessLanguage(pQueueItem);
              break;

            case (int)Entity.Movie:
              ProcessMovie(pQueueItem);
              break;

            case (int)Entity.MovieActorRole:
              ProcessMovieActorRole(pQueueItem);
              break;

            case (int)Entity.MovieCollection:
              ProcessMovieCollection(pQueueItem);
              break;

            case (int)Entity.MovieCountry:
              ProcessMovieCountry(pQueueItem);
              break;

            case (int)Entity.MovieGenre:
              ProcessMovieGenre(pQueueItem);
              break;

            case (int)Entity.MovieUserGroup:
              ProcessMovieUserGroup(pQueueItem);
              break;

            case (int)Entity.MovieHistory:
              ProcessMovieHistory(pQueueItem);
              break;

            case (int)Entity.MovieInfo:
              ProcessMovieInfo(pQueueItem);
              break;

            case (int)Entity.MovieLanguage:
              ProcessMovieLanguage(pQueueItem);
              break;

            case (int)Entity.MovieMediaInfo:
              ProcessMovieMediaInfo(pQueueItem);
              break;

            case (int)Entity.MovieStudio:
              ProcessMovieStudio(pQueueItem);
              break;

            case (int)Entity.MovieUrl:
              ProcessMovieUrl(pQueueItem);
              break;

            case (int)Entity.MovieWriter:
              ProcessMovieWriter(pQueueItem);
              break;

            case (int)Entity.MPAA:
              ProcessMPAA(pQueueItem);
              break;

            case (int)Entity.Part:
              ProcessPart(pQueueItem);
              break;

            case (int)Entity.Path:
              ProcessPath(pQueueItem);
              break;

            case (int)Entity.Resume:
              ProcessResume(pQueueItem);
              break;

            case (int)Entity.Role:
              ProcessRole(pQueueItem);
              break;

            case (int)Entity.Studio:
              ProcessStudio(pQueueItem);
              break;

            case (int)Entity.UserGroup:
              ProcessUserGroup(pQueueItem);
              break;

            case (int)Entity.VideoThumbBList:
              ProcessVideoThumbBList(pQueueItem);
              break;

            case (int)Entity.Writer:
              ProcessWriter(pQueueItem);
              break;
          }
          break;
      }
    }

    #region database methods

    /// <summary>
    /// Upsert keyed on the album name, compared case-insensitively by upper-casing both sides. With
    /// a match, Delete removes the first matching row, Update copies every listed column over it
    /// unconditionally, and Add changes nothing. Without a match, only Add inserts the supplied
    /// object; Delete and Update do nothing. SaveChanges runs in every case. The result is the
    /// matched row (even after a delete) or the added object, or null when the file is locked,
    /// nothing matched, or an exception occurred.
    /// </summary>
    public static album ProcessAlbum(TypeQueue pQueueItem)
    {
      List<album> album = null;
      album itemFound = null;

      // The cast runs before the try, so Data that is not an album throws out of this method
      // instead of being logged.
      album itemChange = (album)pQueueItem.Data;

      try
      {
        // When the file is locked, the change is skipped rather than retried and null is returned,
        // the same result as "no row matched". The item has already been dequeued, so it is not
        // processed again.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Create EF connection for database processing
          using (musicDatabase = ConnectMusic())
          {
            // Specify upsert transaction table(s) with expression to query on
            album = musicDatabase.albums.Where(p => p.strAlbum.ToUpper() == itemChange.strAlbum.ToUpper()).ToList();

            // Only the first match is used. If "Abbey Road" and "ABBEY ROAD" both exist, an update
            // changes one of them and leaves the other as it was.
            if (album.Count > 0)
            {
              itemFound = album.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                musicDatabase.albums.Remove(itemFound);
              }

              if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                itemFound.iBitRate = itemChange.iBitRate;
                itemFound.iBPM = itemChange.iBPM;
                itemFound.iChannels = itemChange.iChannels;
                itemFound.iDisc = itemChange.iDisc;
                itemFound.iDuration = itemChange.iDuration;
                itemFound.iNumDisc = itemChange.iNumDisc;
                itemFound.iNumTracks = itemChange.iNumTracks;
                itemFound.iRating = itemChange.iRating;
                itemFound.iSampleRate = itemChange.iSampleRate;
                itemFound.iYear = itemChange.iYear;
                itemFound.strBitRateMode = itemChange.strBitRateMode;
                itemFound.strFileType = itemChange.strFileType;
                itemFound.strFullCodec = itemChange.strFullCodec;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // The caller's own object is added and returned, not a copy.
              itemFound = itemChange;
              musicDatabase.albums.Add(itemFound);
            }

            // commit changes to each row
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, including one from SaveChanges, yields null. Changes staged in the context
        // are dropped when the using block disposes it.
        itemFound = null;
        Log.Error("ProcessAlbum: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemFound;
    }

    /// <summary>
    /// Same upsert pattern as ProcessAlbum, but keyed on an exact idActor match. Update touches
    /// only strActor and assigns it only when the value differs.
    /// </summary>
    public static actor ProcessActor(TypeQueue pQueueItem)
    {
      List<actor> actor = null;
      actor itemFound = null;

      // Both the cast and the debug log below run outside the try, so Data of another type, or
      // null, ends in an exception that leaves this method.
      actor itemChange = (actor)pQueueItem.Data;
      Log.Debug("ProcessActor: start itemChange.idActor: {0}", itemChange.idActor);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Create EF connection for database processing
          using (videoDatabase = ConnectVideo())
          {
            // Specify upsert transaction table(s) with expression to query on
            actor = videoDatabase.actors.Where(p => p.idActor == itemChange.idActor).ToList();

            if (actor.Count > 0)
            {
              itemFound = actor.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.actors.Remove(itemFound);
              }

              // for update statements, update the columns that have been changed only.
              if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                if (itemFound.strActor != itemChange.strActor)
                {
                  itemFound.strActor = itemChange.strActor;
                }
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // An Add whose idActor already exists takes the match branch instead and inserts
              // nothing.
              itemFound = itemChange;
              videoDatabase.actors.Add(itemFound);

            }

            // commit changes to each row
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemFound = null;
        Log.Error("ProcessActor: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemFound;
    }

    /// <summary>
    /// Upsert of an actor's details keyed on idActor. When ForeignKeyName is set, idActor is first
    /// replaced by the id of the actor found by that name. Update copies each of the eight detail
    /// columns only when its value differs.
    /// </summary>
    public static actorinfo ProcessActorInfo(TypeQueue pQueueItem)
    {
      List<actor> actor = null;
      List<actorinfo> actorinfo = null;
      actorinfo itemFound = null;

      actorinfo itemChange = (actorinfo)pQueueItem.Data;

      Log.Debug("ProcessActor: start itemChange.idActor: {0}", itemChange.idActor);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Create EF connection for database processing
          using (videoDatabase = ConnectVideo())
          {
            // if foreign key is active, fetch new primary key
            if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // The name match is case-insensitive. With ForeignKeyName "abc" and an actor stored
              // as "ABC" with idActor 42, itemChange.idActor becomes 42 before the actorinfos
              // lookup. If no actor matches, the idActor already in the item is used unchanged.
              actor = videoDatabase.actors.Where(p => p.strActor.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();

              if (actor.Count > 0)
              {
                // This writes into the caller's object, so the resolved id stays on it after the
                // method returns and, on an Add, is the id that gets inserted.
                itemChange.idActor = actor[0].idActor;
              }
            }

            // Specify upsert transaction table(s) with expression to query on
            actorinfo = videoDatabase.actorinfos.Where(p => p.idActor == itemChange.idActor).ToList();

            // Same branch rules as ProcessActor: Add inserts only when no details row exists for
            // the resolved idActor, and Delete or Update with no row do nothing apart from the
            // empty SaveChanges.
            if (actorinfo.Count > 0)
            {
              itemFound = actorinfo.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.actorinfos.Remove(itemFound);
              }

              // for update statements, update the columns that have been changed only.
              if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                if (itemFound.dateofbirth != itemChange.dateofbirth)
                {
                  itemFound.dateofbirth = itemChange.dateofbirth;
                }
                if (itemFound.placeofbirth != itemChange.placeofbirth)
                {
                  itemFound.placeofbirth = itemChange.placeofbirth;
                }
                if (itemFound.minibio != itemChange.minibio)
                {
                  itemFound.minibio = itemChange.minibio;
                }
                if (itemFound.biography != itemChange.biography)
                {
                  itemFound.biography = itemChange.biography;
                }
                if (itemFound.thumbURL != itemChange.thumbURL)
                {
                  itemFound.thumbURL = itemChange.thumbURL;
                }
                if (itemFound.dateofdeath != itemChange.dateofdeath)
                {
                  itemFound.dateofdeath = itemChange.dateofdeath;
                }
                if (itemFound.placeofdeath != itemChange.placeofdeath)
                {
                  itemFound.placeofdeath = itemChange.placeofdeath;
                }
                if (itemFound.lastupdate != itemChange.lastupdate)
                {
                  itemFound.lastupdate = itemChange.lastupdate;
                }
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemFound = itemChange;
              videoDatabase.actorinfos.Add(itemFound);
            }

            // commit changes to each row
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemFound = null;
        Log.Error("ProcessActorInfo: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      // Returns the row found or added, or null on a lock, on a Delete or Update with no row, or
      // after an exception.
      return itemFound;
    }

    #endregion

    #endregion
  }
}
