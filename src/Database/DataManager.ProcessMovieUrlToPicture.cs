/*
 * Applies queued add, update and delete requests to the video, fanart and picture databases, with
 * one static method per table. Each method casts the queue item's Data to its entity type and
 * opens a connection held in a shared static field. It then looks up an existing row by that
 * table's natural key and, depending on the item's Transaction code, removes that row, copies
 * fields onto it or adds the new entity, before calling SaveChanges. Link and child tables first
 * turn the name strings in ForeignKeyName into ids. Each method returns the affected entity, or
 * null when the database is locked, nothing applied, or an exception was caught and logged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.Video.Database;
using MediaPortal.Fanart.Database;
using MediaPortal.GUI.Library;
using MediaPortal.Picture.Database;

namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    #region Database queue readers

    #region Video

    /// <summary>
    /// Looks up the url row by movie id alone, so this method only ever finds one row per movie; if
    /// several are stored, only the first one returned is touched. The result is the removed,
    /// updated or already stored row, the newly added item, or null.
    /// </summary>
    public static movieurl ProcessMovieUrl(TypeQueue pQueueItem)
    {
      List<movie> movie = null;
      List<movieurl> listChange = null;      
      movieurl itemAdd = null;
      // The cast and the debug log run before the try block, so Data of another type throws to the
      // caller instead of being logged and turned into a null result.
      movieurl itemChange = (movieurl)pQueueItem.Data;
      Log.Debug("ProcessMovieUrl: start itemChange.idMovie: {0}", itemChange.idMovie);

      try
      {
        // When IsDbLocked reports the database as locked, the whole body is skipped and itemAdd
        // stays null, which is what the caller gets back.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The context is stored in the static videoDatabase field shared with the other video
          // methods, and it is disposed when this block ends.
          using (videoDatabase = ConnectVideo())
          {
            // Need to get id's for movie
            if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // Both sides are upper-cased, so the file name matches without regard to case; for
              // example, the key "C:\Movies\A.MKV" finds a movie stored as "c:\movies\a.mkv". Only
              // the first match's id is used, and with no match the idMovie already carried in the
              // data is kept.
              movie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (movie.Count > 0)
              {
                itemChange.idMovie = movie[0].idMovie;
              }
            }

            // Find movie to change
            listChange = videoDatabase.movieurls.Where(p => p.idMovie == itemChange.idMovie).ToList();
            if (listChange.Count > 0)
            {
              // A stored row takes precedence over Add: an Add for a movie that already has a url
              // returns that stored row unchanged instead of inserting a second one.
              itemAdd = listChange.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Removal is only staged on the context here; it reaches the database through the
                // SaveChanges call below.
                videoDatabase.movieurls.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Each of the four fields is copied only when it differs from the stored value;
                // every other column keeps what was stored.
                if (itemAdd.database != itemChange.database)
                {
                  itemAdd.database = itemChange.database;
                }
                if (itemAdd.title != itemChange.title)
                {
                  itemAdd.title = itemChange.title;
                }
                if (itemAdd.url != itemChange.url)
                {
                  itemAdd.url = itemChange.url;
                }
                if (itemAdd.imdburl != itemChange.imdburl)
                {
                  itemAdd.imdburl = itemChange.imdburl;
                }
              }
            }
            else
            {
              // With no stored row, only Add acts; Delete or Update for a missing movie leaves
              // itemAdd null, and that null is returned.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                videoDatabase.movieurls.Add(itemAdd);
              }
            }

            // Runs on every path inside the connection, even when nothing was staged. If it
            // throws, the catch below replaces the already set result with null.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Callers learn of the failure only through the null result; the message, inner exception
        // and stack go to the error log.
        itemAdd = null;
        Log.Error("ProcessMovieUrl: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Maintains the link between a movie and a user group, identified by the pair of ids.
    /// ForeignKeyName may carry both names as "movie file|group name", so either id can be resolved
    /// from its name when the item is processed.
    /// </summary>
    public static movieusergroup ProcessMovieUserGroup(TypeQueue pQueueItem)
    {
      string foreignKeyNameMovie = null;
      string foreignKeyNameUserGroup = null;
      List<usergroup> userGroup = null;      
      List<movie> movie = null;
      List<movieusergroup> listChange = null;      
      movieusergroup itemAdd = null;
      movieusergroup itemChange = (movieusergroup)pQueueItem.Data;
      Log.Debug("ProcessMovieUserGroup: start itemChange.idMovie: {0} - itemChange.idUserGroup: {1}", itemChange.idMovie, itemChange.idUserGroup);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Example: "D:\a.avi|Favourites" gives the movie key "D:\a.avi" and the group key
          // "Favourites". "|Favourites" leaves the movie key null, so the data's idMovie is used.
          // Text without a pipe is taken entirely as the movie key, and any segments after a
          // second pipe are ignored.
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] queueKeys = pQueueItem.ForeignKeyName.Split('|');
              // Split always returns at least one element, so these checks in effect only skip
              // empty segments, such as the empty first segment of "|Favourites".
              if (queueKeys.Length > 0 && !string.IsNullOrEmpty(queueKeys[0]))
              {
                foreignKeyNameMovie = queueKeys[0];
              }
              if (queueKeys.Length > 1 && !string.IsNullOrEmpty(queueKeys[1]))
              {
                foreignKeyNameUserGroup = queueKeys[1];
              }
            }
            else
            {
              foreignKeyNameMovie = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            // Need to get id's for movie
            if (!string.IsNullOrEmpty(foreignKeyNameMovie))
            {
              // Matching works as in ProcessMovieUrl: case is ignored, the first match wins, and a
              // miss keeps the id already in the data.
              movie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == foreignKeyNameMovie.ToUpper()).ToList();
              if (movie.Count > 0)
              {
                itemChange.idMovie = movie[0].idMovie;
              }
            }

            // Need to get id's for usergroup
            if (!string.IsNullOrEmpty(foreignKeyNameUserGroup))
            {
              // Group names are compared without regard to case; with no matching group, the
              // idUserGroup sent in the data is used as is.
              userGroup = videoDatabase.usergroups.Where(p => p.strUserGroup.ToUpper() == foreignKeyNameUserGroup.ToUpper()).ToList();
              if (userGroup.Count > 0)
              {
                itemChange.idUserGroup = userGroup[0].idUserGroup;
              }
            }

            // Find movie to change
            listChange = videoDatabase.movieusergroups.Where(p => p.idMovie == itemChange.idMovie && p.idUserGroup == itemChange.idUserGroup).ToList();
            // Both ids must match. A link that already exists is returned for an Add unchanged, so
            // repeated Add requests for the same pair never store a second link.
            if (listChange.Count > 0)
            {
              itemAdd = listChange.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.movieusergroups.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {                
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                // A pair whose names resolved to nothing is still added with the ids carried in
                // the data.
                videoDatabase.movieusergroups.Add(itemAdd);
              }
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessMovieUserGroup: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Follows the same flow as ProcessMovieUserGroup, but the second pipe segment is resolved
    /// against writer names to set idWriter.
    /// </summary>
    public static moviewriter ProcessMovieWriter(TypeQueue pQueueItem)
    {
      string foreignKeyNameMovie = null;
      string foreignKeyNameWriter = null;
      List<writer> writer = null;
      List<movie> movie = null;
      List<moviewriter> listChange = null;      
      moviewriter itemAdd = null;
      moviewriter itemChange = (moviewriter)pQueueItem.Data;
      Log.Debug("ProcessMovieWriter: start itemChange.idMovie: {0} - itemChange.idCredit: {1}", itemChange.idMovie, itemChange.idWriter);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] queueKeys = pQueueItem.ForeignKeyName.Split('|');
              if (queueKeys.Length > 0 && !string.IsNullOrEmpty(queueKeys[0]))
              {
                foreignKeyNameMovie = queueKeys[0];
              }
              if (queueKeys.Length > 1 && !string.IsNullOrEmpty(queueKeys[1]))
              {
                foreignKeyNameWriter = queueKeys[1];
              }
            }
            else
            {
              foreignKeyNameMovie = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            // Need to get id's for movie
            if (!string.IsNullOrEmpty(foreignKeyNameMovie))
            {
              movie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == foreignKeyNameMovie.ToUpper()).ToList();
              if (movie.Count > 0)
              {
                itemChange.idMovie = movie[0].idMovie;
              }
            }

            // Need to get id's for writer
            if (!string.IsNullOrEmpty(foreignKeyNameWriter))
            {
              // Writer names are compared without regard to case; with no match, the idWriter
              // already in the data stays.
              writer = videoDatabase.writers.Where(p => p.strWriter.ToUpper() == foreignKeyNameWriter.ToUpper()).ToList();
              if (writer.Count > 0)
              {
                itemChange.idWriter = writer[0].idWriter;
              }
            }

            // Find movie to change
            listChange = videoDatabase.moviewriters.Where(p => p.idMovie == itemChange.idMovie && p.idWriter == itemChange.idWriter).ToList();
            // A row counts only when both the movie and the writer id match, so one movie can link
            // to many writers and one writer to many movies.
            if (listChange.Count > 0)
            {
              itemAdd = listChange.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.moviewriters.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                videoDatabase.moviewriters.Add(itemAdd);
              }
            }

            // Delete and Add are staged above and written here together with any other pending
            // changes on the context.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessMovieWriter: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Rating rows are identified only by their text, compared without regard to case, so "pg-13"
    /// and "PG-13" are the same row and the second Add returns the stored one. No foreign key
    /// lookup is done.
    /// </summary>
    public static mpaa ProcessMPAA(TypeQueue pQueueItem)
    {
      List<mpaa> mpaa = null;
      mpaa itemAdd = null;
      mpaa itemChange = (mpaa)pQueueItem.Data;
      Log.Debug("ProcessMPAA: start itemChange.strLanguage: {0}", itemChange.strMPAA);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // Unlike the link methods, the key comes from the data itself rather than from
            // ForeignKeyName.
            mpaa = videoDatabase.mpaas.Where(p => p.strMPAA.ToUpper() == itemChange.strMPAA.ToUpper()).ToList();
            if (mpaa.Count > 0)
            {
              itemAdd = mpaa.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.mpaas.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                videoDatabase.mpaas.Add(itemAdd);
              }
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessMPAA: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// A part is identified by its movie id plus its file name, compared without regard to case, so
    /// one movie can have several parts as long as their file names differ.
    /// </summary>
    public static part ProcessPart(TypeQueue pQueueItem)
    {
      List<movie> movie = null;
      List<part> listChange = null;      
      part itemAdd = null;
      part itemChange = (part)pQueueItem.Data;
      Log.Debug("ProcessPart: start itemChange.idMovie: {0} - itemChange.strFilename: {1}", itemChange.idMovie, itemChange.strFilename);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // Need to get id's for movie
            if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // ForeignKeyName here is the owning movie's file name, which can differ from the
              // part's own strFilename used in the lookup below.
              movie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (movie.Count > 0)
              {
                itemChange.idMovie = movie[0].idMovie;
              }
            }

            // Because the file name is part of the key, an Update carrying a new file name finds
            // no row and changes nothing.
            listChange = videoDatabase.parts.Where(p => p.idMovie == itemChange.idMovie && p.strFilename.ToUpper() == itemChange.strFilename.ToUpper()).ToList();
            if (listChange.Count > 0)
            {
              itemAdd = listChange.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.parts.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Duration is the only column an Update refreshes on a part.
                if (itemAdd.iduration != itemChange.iduration)
                {
                  itemAdd.iduration = itemChange.iduration;
                }
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                videoDatabase.parts.Add(itemAdd);
              }
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessPart: exception err: {0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Paths are matched on the full path string without regard to case; the stored row's id and
    /// other columns are left as they were.
    /// </summary>
    public static path ProcessPath(TypeQueue pQueueItem)
    {
      List<path> paths = null;
      path itemAdd = null;
      path itemChange = (path)pQueueItem.Data;
      Log.Debug("ProcessPath: start itemChange.strPath: {0}", itemChange.strPath);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            paths = videoDatabase.paths.Where(p => p.strPath.ToUpper() == itemChange.strPath.ToUpper()).ToList();
            if (paths.Count > 0)
            {
              itemAdd = paths.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.paths.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // The cdlabel is the only column an Update copies, and it is copied only when it
                // differs.
                if (itemAdd.cdlabel != itemChange.cdlabel)
                {
                  itemAdd.cdlabel = itemChange.cdlabel;
                }
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                videoDatabase.paths.Add(itemAdd);
              }
            }

            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    #endregion

    #region Fanart

    /// <summary>
    /// Blacklist rows are identified by their online name, compared without regard to case.
    /// </summary>
    public static blacklist ProcessBlacklist(TypeQueue pQueueItem)
    {
      List<blacklist> blacklist = null;
      blacklist itemAdd = null;
      blacklist itemChange = (blacklist)pQueueItem.Data;
      Log.Debug("ProcessBlacklist: start itemChange.strOnlineName: {0}", itemChange.strOnlineName);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The fanart methods share the static fanartDatabase field in the same way the video
          // methods share videoDatabase.
          using (fanartDatabase = ConnectFanart())
          {
            blacklist = fanartDatabase.blacklists.Where(p => p.strOnlineName.ToUpper() == itemChange.strOnlineName.ToUpper()).ToList();
            if (blacklist.Count > 0)
            {
              itemAdd = blacklist.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.blacklists.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // The file name is overwritten without comparison, so an Update carrying a null or
                // empty strFilename replaces the stored value with it.
                itemAdd.strFilename = itemChange.strFilename;
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.blacklists.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessBlacklist: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Categories are keyed by parent id plus name, so "Actors" under two different parents are two
    /// rows; an Add with a known name under a new idParentCategory inserts a new row.
    /// </summary>
    public static category ProcessCategory(TypeQueue pQueueItem)
    {
      List<category> category = null;
      category itemAdd = null;
      category itemChange = (category)pQueueItem.Data;
      Log.Debug("ProcessCategory: start itemChange.idParentCategory: {0} - itemChange.strCategory: {1}", itemChange.idParentCategory, itemChange.strCategory);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            // The parent id must match exactly; only the name comparison ignores case.
            category = fanartDatabase.categories.Where(p => p.idParentCategory == itemChange.idParentCategory && p.strCategory.ToUpper() == itemChange.strCategory.ToUpper()).ToList();
            if (category.Count > 0)
            {
              itemAdd = category.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.categories.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.categories.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessCategory: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Dimensions are matched on the exact height and width pair; for example, height 1080 with
    /// width 1920 and height 1920 with width 1080 are different rows.
    /// </summary>
    public static dimension ProcessDimension(TypeQueue pQueueItem)
    {
      List<dimension> dimension = null;
      dimension itemAdd = null;
      dimension itemChange = (dimension)pQueueItem.Data;
      Log.Debug("ProcessDimension: start itemChange.iHeight: {0} - itemChange.iWidth: {1}", itemChange.iHeight, itemChange.iWidth);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            dimension = fanartDatabase.dimensions.Where(p => p.iHeight == itemChange.iHeight && p.iWidth == itemChange.iWidth).ToList();
            if (dimension.Count > 0)
            {
              itemAdd = dimension.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.dimensions.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.dimensions.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessDimension: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Parameters act as a name to value store keyed by strParam without regard to case. An Add for
    /// an existing name returns the stored row and does not change its value; only Update replaces
    /// strValue.
    /// </summary>
    public static param ProcessParam(TypeQueue pQueueItem)
    {
      List<param> param = null;
      param itemAdd = null;
      param itemChange = (param)pQueueItem.Data;
      Log.Debug("ProcessParam: start itemChange.strParam: {0}", itemChange.strParam);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            param = fanartDatabase.parameters.Where(p => p.strParam.ToUpper() == itemChange.strParam.ToUpper()).ToList();
            if (param.Count > 0)
            {
              itemAdd = param.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.parameters.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // The value is copied unconditionally, including null.
                itemAdd.strValue = itemChange.strValue;
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.parameters.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessParam: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Providers are identified only by their name, compared without regard to case; the stored row
    /// is returned for Add and Update alike.
    /// </summary>
    public static provider ProcessProvider(TypeQueue pQueueItem)
    {
      List<provider> provider = null;
      provider itemAdd = null;
      provider itemChange = (provider)pQueueItem.Data;
      Log.Debug("ProcessProvider: start itemChange.strProvider: {0}", itemChange.strProvider);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            provider = fanartDatabase.providers.Where(p => p.strProvider.ToUpper() == itemChange.strProvider.ToUpper()).ToList();
            if (provider.Count > 0)
            {
              itemAdd = provider.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.providers.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.providers.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessProvider: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Ratio rows are matched by plain equality on iRatio, so two ratios count as one row only when
    /// their values are exactly equal.
    /// </summary>
    public static ratio ProcessRatio(TypeQueue pQueueItem)
    {
      List<ratio> ratio = null;
      ratio itemAdd = null;
      ratio itemChange = (ratio)pQueueItem.Data;
      Log.Debug("ProcessRatio: start itemChange.iRatio: {0}", itemChange.iRatio);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (fanartDatabase = ConnectFanart())
          {
            ratio = fanartDatabase.ratios.Where(p => p.iRatio == itemChange.iRatio).ToList();
            if (ratio.Count > 0)
            {
              itemAdd = ratio.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                fanartDatabase.ratios.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                fanartDatabase.ratios.Add(itemAdd);
              }
            }

            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessRatio: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    #endregion

    #region Picture

    /// <summary>
    /// The picture methods use the static pictureDatabase field and the same lookup, stage and save
    /// sequence as the video and fanart methods.
    /// </summary>
    public static orientation ProcessOrientation(TypeQueue pQueueItem)
    {
      List<orientation> orientation = null;
      orientation itemAdd = null;
      orientation itemChange = (orientation)pQueueItem.Data;
      Log.Debug("ProcessOrientation: start itemChange.strOrientation: {0}", itemChange.strOrientation);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // Orientation names are compared without regard to case, so an Add that differs only
            // in case returns the stored row.
            orientation = pictureDatabase.orientations.Where(p => p.strOrientation.ToUpper() == itemChange.strOrientation.ToUpper()).ToList();
            if (orientation.Count > 0)
            {
              itemAdd = orientation.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.orientations.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                pictureDatabase.orientations.Add(itemAdd);
              }
            }

            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessOrientation: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    /// <summary>
    /// Pictures are keyed by their file path, compared without regard to case. An Add for a file
    /// already stored returns the stored row without refreshing its data; an Update is needed for
    /// that.
    /// </summary>
    public static picture ProcessPicture(TypeQueue pQueueItem)
    {
      List<picture> picture = null;
      picture itemAdd = null;
      picture itemChange = (picture)pQueueItem.Data;
      Log.Debug("ProcessPicture: start itemChange.strFile: {0}", itemChange.strFile);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            picture = pictureDatabase.pictures.Where(p => p.strFile.ToUpper() == itemChange.strFile.ToUpper()).ToList();
            if (picture.Count > 0)
            {
              itemAdd = picture.First();

              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.pictures.Remove(itemAdd);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // These six fields are copied unconditionally on Update, even when equal or null;
                // strFile and any other columns keep their stored values.
                itemAdd.iRotation = itemChange.iRotation;
                itemAdd.strDateTaken = itemChange.strDateTaken;
                itemAdd.iImageWidth = itemChange.iImageWidth;
                itemAdd.iImageHeight = itemChange.iImageHeight;
                itemAdd.iImageXReso = itemChange.iImageXReso;
                itemAdd.iImageYReso = itemChange.iImageYReso;
              }
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                itemAdd = itemChange;
                pictureDatabase.pictures.Add(itemAdd);
              }
            }

            // As in the other methods, a failure while saving is caught below, and the picture is
            // then reported as null even though it was found or staged.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        itemAdd = null;
        Log.Error("ProcessPicture: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return itemAdd;
    }

    #endregion

    #endregion
  }
}
