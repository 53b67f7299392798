/*
 * Applies queued add, update and delete requests to the picture, video, music and fanart
 * databases, with one method per entity type. Each method casts the queue item's Data to its
 * entity and opens a fresh context in a shared static member of the class. It then looks up an
 * existing row by that entity's natural key and removes, patches or inserts it before saving once.
 * Some video methods first resolve a foreign id from the text in ForeignKeyName and write it back
 * into the queued object. Every method returns the row it found or added, or null when the
 * database is reported locked, nothing matched without an Add, or an exception was caught.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;

using MediaPortal.Fanart.Database;
using MediaPortal.Music.Database;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;

namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    #region Picture Database

    /// <summary>
    /// Matches iso rows on strISO by uppercasing both sides, so "d:\Disc.iso" and "D:\DISC.ISO" are
    /// the same row. When a match exists, the stored row is returned whatever the transaction. An
    /// Add of a known name therefore inserts nothing and hands back the existing row.
    /// </summary>
    public static MediaPortal.Picture.Database.iso ProcessISO(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.iso> lstResult = new List<MediaPortal.Picture.Database.iso>();
      MediaPortal.Picture.Database.iso itemEntity = null;

      // The cast and the Debug line run before the try. Data must therefore be a non-null iso: any
      // other type, or null, escapes this method as an exception instead of producing a null
      // result.
      MediaPortal.Picture.Database.iso itemChange = (MediaPortal.Picture.Database.iso)pQueueItem.Data;

      Log.Debug(string.Format("ProcessISO: start itemChange.strISO: {0}", itemChange.strISO));

      // Work happens only when IsDbLocked returns false for the queue item's database. Otherwise
      // the body is skipped with no retry here, and null is returned.
      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The using assigns the shared pictureDatabase member and disposes that context at the
          // end of the block, so each call works against a context it opened itself.
          using (pictureDatabase = ConnectPicture())
          {
            // Every match is materialised. If duplicate names exist in the table, only the first
            // row in the list is acted on below.
            lstResult = pictureDatabase.isos.Where(p => p.strISO.ToUpper() == itemChange.strISO.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              // With a match, Delete removes the row and Update changes nothing. A matching Add
              // also changes nothing; each of these falls through to SaveChanges and returns the
              // stored row.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.isos.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // Reached only when no row matched and the request is Add. The queued instance
              // itself is tracked and inserted, so the caller gets back the same object it queued.
              itemEntity = itemChange;
              pictureDatabase.isos.Add(itemEntity);
            }

            // Runs on every branch, including the no-op ones, so a Remove or Add above is only
            // committed here.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // A failure in the lookup, the Add or Remove, or SaveChanges all end as null. Callers
        // cannot tell this apart from a locked database or an unmatched Update; the details appear
        // only in the error log.
        itemEntity = null;
        Log.Error(string.Format("ProcessISO: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Follows the same flow as ProcessISO for keyword rows, keyed case-insensitively on
    /// strKeyword. Update copies no fields, so it only returns the stored row.
    /// </summary>
    public static MediaPortal.Picture.Database.keyword ProcessKeyword(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.keyword> lstResult = new List<MediaPortal.Picture.Database.keyword>();
      MediaPortal.Picture.Database.keyword itemEntity = null;

      MediaPortal.Picture.Database.keyword itemChange = (MediaPortal.Picture.Database.keyword)pQueueItem.Data;

      Log.Debug(string.Format("ProcessKeyword: start itemChange.strKeyword: {0}", itemChange.strKeyword));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // Compared by uppercasing both sides, so "Beach" and "BEACH" select the same keyword.
            lstResult = pictureDatabase.keywords.Where(p => p.strKeyword.ToUpper() == itemChange.strKeyword.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.keywords.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // A new keyword is inserted only for Add. An Update or Delete of an unknown keyword
              // returns null without touching the table.
              itemEntity = itemChange;
              pictureDatabase.keywords.Add(itemEntity);
            }

            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessKeyword: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Keyword-to-picture link rows are matched on the exact pair of ids rather than on text.
    /// Adding a pair that already exists returns the stored link unchanged.
    /// </summary>
    public static MediaPortal.Picture.Database.keywordpicture ProcessKeywordPicture(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.keywordpicture> lstResult = new List<MediaPortal.Picture.Database.keywordpicture>();
      MediaPortal.Picture.Database.keywordpicture itemEntity = null;

      MediaPortal.Picture.Database.keywordpicture itemChange = (MediaPortal.Picture.Database.keywordpicture)pQueueItem.Data;

      Log.Debug(string.Format("ProcessKeywordPicture: start itemChange.idKeyword: {0} - itemChange.idPicture: {1}", itemChange.idKeyword, itemChange.idPicture));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // Both idKeyword and idPicture must already be set on the queued object, because
            // nothing here looks them up from names.
            lstResult = pictureDatabase.keywordpictures.Where(p => p.idKeyword == itemChange.idKeyword && p.idPicture == itemChange.idPicture).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.keywordpictures.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // The new link is stored with the ids exactly as queued. For example, idKeyword 4
              // with idPicture 12 becomes a row only if no 4/12 pair was found.
              itemEntity = itemChange;
              pictureDatabase.keywordpictures.Add(itemEntity);
            }

            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessKeywordPicture: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }


    /// <summary>
    /// Language rows live in the video database, so this method opens ConnectVideo and the shared
    /// videoDatabase member instead of the picture context.
    /// </summary>
    public static MediaPortal.Video.Database.language ProcessLanguage(TypeQueue pQueueItem)
    {
      List<MediaPortal.Video.Database.language> lstResult = new List<MediaPortal.Video.Database.language>();
      MediaPortal.Video.Database.language itemEntity = null;

      MediaPortal.Video.Database.language itemChange = (MediaPortal.Video.Database.language)pQueueItem.Data;

      Log.Debug(string.Format("ProcessLanguage: start itemChange.strLanguage: {0}", itemChange.strLanguage));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // Matched case-insensitively on strLanguage, so "english" finds a stored "English".
            lstResult = videoDatabase.languages.Where(p => p.strLanguage.ToUpper() == itemChange.strLanguage.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.languages.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemEntity = itemChange;
              videoDatabase.languages.Add(itemEntity);
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessLanguage: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Handles last.fm user rows in the music database, keyed case-insensitively on strUserName.
    /// This is one of the methods whose Update actually changes data.
    /// </summary>
    public static MediaPortal.Music.Database.lastfmuser ProcessLastFMUser(TypeQueue pQueueItem)
    {
      List<MediaPortal.Music.Database.lastfmuser> lstResult = new List<MediaPortal.Music.Database.lastfmuser>();
      MediaPortal.Music.Database.lastfmuser itemEntity = null;

      MediaPortal.Music.Database.lastfmuser itemChange = (MediaPortal.Music.Database.lastfmuser)pQueueItem.Data;

      Log.Debug(string.Format("ProcessLastFMUser: start itemChange.strUserName: {0}", itemChange.strUserName));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (musicDatabase = ConnectMusic())
          {
            lstResult = musicDatabase.lastfmusers.Where(p => p.strUserName.ToUpper() == itemChange.strUserName.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                musicDatabase.lastfmusers.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Update copies only strSK onto the stored row. The user name is the match key,
                // and every other column keeps its stored value.
                itemEntity.strSK = itemChange.strSK;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemEntity = itemChange;
              musicDatabase.lastfmusers.Add(itemEntity);
            }

            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessLastFMUser: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Lens rows are matched case-insensitively on strLens. Update refreshes only the make, because
    /// the lens name itself is the lookup key.
    /// </summary>
    public static MediaPortal.Picture.Database.lens ProcessLens(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.lens> lstResult = new List<MediaPortal.Picture.Database.lens>();
      MediaPortal.Picture.Database.lens itemEntity = null;

      MediaPortal.Picture.Database.lens itemChange = (MediaPortal.Picture.Database.lens)pQueueItem.Data;

      Log.Debug(string.Format("ProcessLens: start itemChange.strLens: {0}", itemChange.strLens));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            lstResult = pictureDatabase.lenses.Where(p => p.strLens.ToUpper() == itemChange.strLens.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.lenses.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Only strLensMake is taken from the queued object; the stored row is otherwise
                // left as it was.
                itemEntity.strLensMake = itemChange.strLensMake;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemEntity = itemChange;
              pictureDatabase.lenses.Add(itemEntity);
            }

            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessLens: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Fanart media rows are identified by the four-part key idProvider, idCategory, idKey and
    /// strKey. A change in any one of these four values means a different row.
    /// </summary>
    public static MediaPortal.Fanart.Database.media ProcessMedia(TypeQueue pQueueItem)
    {
      List<MediaPortal.Fanart.Database.media> lstResult = new List<MediaPortal.Fanart.Database.media>();
      MediaPortal.Fanart.Database.media itemEntity = null;

      MediaPortal.Fanart.Database.media itemChange = (MediaPortal.Fanart.Database.media)pQueueItem.Data;

      Log.Debug(String.Format("ProcessMedia: start itemChange.idProvider: {0} - itemChange.idCategory: {1} - itemChange.idKey: {2}", itemChange.idProvider, itemChange.idCategory, itemChange.idKey));
      Log.Debug(String.Format("ProcessMedia: idMedia itemChange.idMedia: {0}", itemChange.idMedia));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            // strKey is compared with plain equality, without the uppercasing used for the text
            // keys in the other methods.
            lstResult = fanartDatabase.medias.Where(p => p.idProvider == itemChange.idProvider && p.idCategory == itemChange.idCategory && p.idKey == itemChange.idKey && p.strKey == itemChange.strKey).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.medias.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Update copies these five availability, protection and timestamp fields. The four
                // key fields and any other column stay as stored.
                itemEntity.isAvailableRandom = itemChange.isAvailableRandom;
                itemEntity.isEnabled = itemChange.isEnabled;
                itemEntity.isProtected = itemChange.isProtected;
                itemEntity.strLastAccess = itemChange.strLastAccess;
                itemEntity.strTimestamp = itemChange.strTimestamp;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // For Add, the queued media becomes the stored row, including whatever idMedia it
              // carries.
              itemEntity = itemChange;
              fanartDatabase.medias.Add(itemEntity);
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Same flow as ProcessISO for metering mode rows, keyed case-insensitively on strMeteringMode,
    /// with no fields patched on Update.
    /// </summary>
    public static MediaPortal.Picture.Database.meteringmode ProcessMeteringMode(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.meteringmode> lstResult = new List<MediaPortal.Picture.Database.meteringmode>();
      MediaPortal.Picture.Database.meteringmode itemEntity = null;

      MediaPortal.Picture.Database.meteringmode itemChange = (MediaPortal.Picture.Database.meteringmode)pQueueItem.Data;

      Log.Debug(string.Format("ProcessMeteringMode: start itemChange.strMeteringMode: {0}", itemChange.strMeteringMode));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // The uppercased comparison means "Spot" and "SPOT" select the same metering mode row.
            lstResult = pictureDatabase.meteringmodes.Where(p => p.strMeteringMode.ToUpper() == itemChange.strMeteringMode.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.meteringmodes.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemEntity = itemChange;
              pictureDatabase.meteringmodes.Add(itemEntity);
            }

            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMeteringMode: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Movie rows are keyed on folder id plus filename. ForeignKeyName can carry the folder's path
    /// text, which is turned into idPath before the match.
    /// </summary>
    public static MediaPortal.Video.Database.movie ProcessMovie(TypeQueue pQueueItem)
    {
      List<MediaPortal.Video.Database.path> lstPath = new List<MediaPortal.Video.Database.path>();
      List<MediaPortal.Video.Database.movie> lstResult = new List<MediaPortal.Video.Database.movie>();
      MediaPortal.Video.Database.movie itemEntity = null;

      MediaPortal.Video.Database.movie itemChange = (MediaPortal.Video.Database.movie)pQueueItem.Data;

      Log.Debug(string.Format("ProcessMovie: start itemChange.idPath: {0} - itemChange.ForeignKeyName: {1} - pQueueItem.strFilename: {2}", itemChange.idPath, pQueueItem.ForeignKeyName, itemChange.strFilename));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // When ForeignKeyName names a path, its idPath replaces the queued one. For example,
            // "C:\Movies\" stored with idPath 7 makes the search below use 7. If no path matches,
            // the queued idPath is kept.
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // Get the idPath value from the path table
              lstPath = videoDatabase.paths.Where(p => p.strPath.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (lstPath.Count > 0)
              {
                // This writes into the queued object itself, so the caller's Data instance carries
                // the resolved idPath afterwards.
                itemChange.idPath = lstPath[0].idPath;
              }
            }

            // Because the key is idPath plus filename, the same filename in two folders is treated
            // as two different movies.
            lstResult = videoDatabase.movies.Where(p => p.idPath == itemChange.idPath && p.strFilename.ToUpper() == itemChange.strFilename.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              Log.Debug("ProcessMovie: exists");

              // Delete removes the movie. Any other transaction, Add included, goes to the else
              // branch and copies six columns where they differ: discid, isStacked, hasSubtitles,
              // iduration, dateAdded and lastupdate. Re-queuing a known file as Add therefore
              // refreshes it.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.movies.Remove(itemEntity);
              }
              else
              {
                // Update if info has changed
                if (itemEntity.discid != itemChange.discid)
                {
                  itemEntity.discid = itemChange.discid;
                }

                if (itemEntity.isStacked != itemChange.isStacked)
                {
                  itemEntity.isStacked = itemChange.isStacked;
                }

                if (itemEntity.hasSubtitles != itemChange.hasSubtitles)
                {
                  itemEntity.hasSubtitles = itemChange.hasSubtitles;
                }

                if (itemEntity.iduration != itemChange.iduration)
                {
                  itemEntity.iduration = itemChange.iduration;
                }

                if (itemEntity.dateAdded != itemChange.dateAdded)
                {
                  itemEntity.dateAdded = itemChange.dateAdded;
                }

                if (itemEntity.lastupdate != itemChange.lastupdate)
                {
                  itemEntity.lastupdate = itemChange.lastupdate;
                }
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // Reached only when no movie matched. The new row uses the resolved idPath, or the
              // queued idPath if no path text matched.
              itemEntity = itemChange;
              videoDatabase.movies.Add(itemEntity);
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMovie: exception err: {0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Links a movie to an actor role. ForeignKeyName, when present, holds a movie filename that is
    /// used to find idMovie before the pair is matched.
    /// </summary>
    public static MediaPortal.Video.Database.movieactorrole ProcessMovieActorRole(TypeQueue pQueueItem)
    {
      List<MediaPortal.Video.Database.movie> lstMovie = new List<MediaPortal.Video.Database.movie>();
      List<MediaPortal.Video.Database.movieactorrole> lstResult = new List<MediaPortal.Video.Database.movieactorrole>();
      MediaPortal.Video.Database.movieactorrole itemEntity = null;

      MediaPortal.Video.Database.movieactorrole itemChange = (MediaPortal.Video.Database.movieactorrole)pQueueItem.Data;

      Log.Debug(string.Format("ProcessMovieActorRole: start itemChange.idMovie: {0} - itemChange.idActorRole: {1}", itemChange.idMovie, itemChange.idActorRole));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // Get the idMovie value from the movie table
              lstMovie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (lstMovie.Count > 0)
              {
                itemChange.idMovie = lstMovie[0].idMovie;
              }
            }

            // The link is matched on the exact idMovie and idActorRole pair, after any filename
            // lookup has replaced idMovie.
            lstResult = videoDatabase.movieactorroles.Where(p => p.idMovie == itemChange.idMovie && p.idActorRole == itemChange.idActorRole).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.movieactorroles.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              itemEntity = itemChange;
              videoDatabase.movieactorroles.Add(itemEntity);
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMovieActorRole: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Links a movie to a collection. It can resolve both ids from text packed into ForeignKeyName
    /// before matching the pair.
    /// </summary>
    public static MediaPortal.Video.Database.moviecollection ProcessMovieCollection(TypeQueue pQueueItem)
    {
      String strFilename = null;
      String strCollection = null;
      String[] splitKeys;
      List<MediaPortal.Video.Database.collection> lstCollection = new List<MediaPortal.Video.Database.collection>();
      List<MediaPortal.Video.Database.movie> lstMovie = new List<MediaPortal.Video.Database.movie>();
      List<MediaPortal.Video.Database.moviecollection> lstResult = new List<MediaPortal.Video.Database.moviecollection>();
      MediaPortal.Video.Database.moviecollection itemEntity = null;

      MediaPortal.Video.Database.moviecollection itemChange = (MediaPortal.Video.Database.moviecollection)pQueueItem.Data;

      Log.Debug(string.Format("ProcessMovieCollection: start itemChange.idMovie: {0} - itemChange.idCollection: {1}", itemChange.idMovie, itemChange.idCollection));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {

          // ForeignKeyName is parsed before the context opens. "film.mkv|Saga" gives filename
          // "film.mkv" and collection "Saga". "|Saga" gives only the collection, and text without
          // '|' is taken whole as the filename. Anything after a second '|' is ignored.
          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              splitKeys = pQueueItem.ForeignKeyName.Split('|');
              if (splitKeys.Length > 0 && !String.IsNullOrEmpty(splitKeys[0]))
              {
                strFilename = splitKeys[0];
              }
              if (splitKeys.Length > 1 && !String.IsNullOrEmpty(splitKeys[1]))
              {
                strCollection = splitKeys[1];
              }
            }
            else
            {
              strFilename = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            // Each part is resolved on its own. A part that is absent or unmatched leaves the
            // queued id unchanged, so the pair below can mix a looked-up id with one the caller
            // supplied.
            if (!String.IsNullOrEmpty(strFilename))
            {
              // Get the idMovie value from the movie table
              lstMovie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == strFilename.ToUpper()).ToList();
              if (lstMovie.Count > 0)
              {
                itemChange.idMovie = lstMovie[0].idMovie;
              }
            }

            if (!String.IsNullOrEmpty(strCollection))
            {
              // Get the idCollection value from the collection table
              lstCollection = videoDatabase.collections.Where(p => p.strCollection.ToUpper() == strCollection.ToUpper()).ToList();
              if (lstCollection.Count > 0)
              {
                itemChange.idCollection = lstCollection[0].idCollection;
              }
            }

            // The link is matched on the idMovie and idCollection pair as it stands after both
            // lookups.
            lstResult = videoDatabase.moviecollections.Where(p => p.idMovie == itemChange.idMovie && p.idCollection == itemChange.idCollection).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.moviecollections.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // No changes occured on this record, only property of data context
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // For Add, the queued link is inserted carrying any ids written into it above.
              itemEntity = itemChange;
              videoDatabase.moviecollections.Add(itemEntity);
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMovieCollection: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      return itemEntity;
    }

    /// <summary>
    /// Collection fanart rows are matched case-insensitively on strName. Update refreshes only
    /// strTimestamp, so the name and any other fields keep their stored values.
    /// </summary>
    public static MediaPortal.Fanart.Database.moviecollectionfanart ProcessMovieCollectionFanart(TypeQueue pQueueItem)
    {
      List<MediaPortal.Fanart.Database.moviecollectionfanart> lstResult = new List<MediaPortal.Fanart.Database.moviecollectionfanart>();
      MediaPortal.Fanart.Database.moviecollectionfanart itemEntity = null;

      MediaPortal.Fanart.Database.moviecollectionfanart itemChange = (MediaPortal.Fanart.Database.moviecollectionfanart)pQueueItem.Data;

      Log.Debug(string.Format("ProcessMovieCollectionFanart: start itemChange.strName: {0}", itemChange.strName));

      try
      {
        // wait until the database is no longer locked
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            lstResult = fanartDatabase.moviecollectionfanarts.Where(p => p.strName.ToUpper() == itemChange.strName.ToUpper()).ToList();

            if (lstResult.Count > 0)
            {
              itemEntity = lstResult.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.moviecollectionfanarts.Remove(itemEntity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // The stored row takes the queued timestamp. Other columns of the queued object
                // are ignored on Update.
                itemEntity.strTimestamp = itemChange.strTimestamp;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // A fanart row for a new collection name is inserted only for Add. Update or Delete
              // of an unknown name returns null.
              itemEntity = itemChange;
              fanartDatabase.moviecollectionfanarts.Add(itemEntity);
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemEntity = null;
        Log.Error(string.Format("ProcessMovieCollectionFanart: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace));
      }

      // Null here covers a locked database, an unmatched non-Add request, or a caught exception;
      // otherwise the result is the stored or newly added row.
      return itemEntity;
    }
    #endregion
  }
}
