/*
 * Applies queued add and delete requests to three lookup tables and provides the entry point for
 * the queue worker thread. Each Process method casts the TypeQueue's Data to its entity type. It
 * does nothing when IsDbLocked reports the target database as locked. Otherwise it connects
 * through ConnectVideo or ConnectPicture, which sets the shared static videoDatabase or
 * pictureDatabase field, and looks for a row whose key matches regardless of case. A match is
 * removed on Delete, and a miss is inserted on Add. The method returns the row found or inserted,
 * or null after a miss, a lock or a logged exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;

namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    #region Regular Tables

    #region Video

    #region videothumbblist

    /// <summary>
    /// Update never changes a column. It only returns the existing row, or null if none matches;
    /// only Add and Delete alter the table.
    /// </summary>
    public static videothumbblist ProcessVideoThumbBList(TypeQueue pQueueItem)
    {
      List<videothumbblist> queryResult = null;
      videothumbblist queryRow = null;
      videothumbblist item = (videothumbblist) pQueueItem.Data;
      int findCacheIndex = -1;

      MediaPortal.GUI.Library.Log.Debug("ProcessVideoThumbBList: start itemChange.strPath: {0}", item.strPath);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // ToUpper on both sides makes the match case-insensitive, so "C:\Movies\A.avi" finds a
            // stored "c:\movies\a.avi". ToList loads every match, and First keeps one of them.
            queryResult = (from p in videoDatabase.videothumbblists
              where
                p.strPath.ToUpper() == item.strPath.ToUpper()
              select p).ToList();
            if (queryResult.Count > 0)
            {
              queryRow = (from p in queryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                videoDatabase.videothumbblists.Remove(queryRow);
            }
            else
            {
              // Add builds a new entity from item's four fields instead of attaching item itself.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                queryRow = new videothumbblist();
                queryRow.strPath = item.strPath;
                queryRow.strExpires = item.strExpires;
                queryRow.strFileDate = item.strFileDate;
                queryRow.strFileSize = item.strFileSize;
                videoDatabase.videothumbblists.Add(queryRow);
              }
            }
            // Save Changes
            videoDatabase.SaveChanges();

            // The cache is synced only after SaveChanges succeeds, because an exception jumps to
            // the catch and skips it. The cache compares strPath exactly, while the table ignores
            // case, so paths that differ only in case count as separate cache entries.
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              VideoDatabase.videoThumbBListList.RemoveAll(d => d.strPath == item.strPath);
            }
            else if (VideoDatabase.videoThumbBListList.Exists(d => d.strPath == item.strPath))
            {
              // Exists and FindIndex each scan the list. The first cached entry with this path is
              // replaced by queryRow.
              findCacheIndex = VideoDatabase.videoThumbBListList.FindIndex(
                delegate (videothumbblist d) { return d.strPath == item.strPath; });
              VideoDatabase.videoThumbBListList[findCacheIndex] = queryRow;
            }
            else if (queryRow != null)
            {
              // Reached only when the path is not cached yet; a null queryRow is never added.
              VideoDatabase.videoThumbBListList.Add(queryRow);
            }
          }
        }
      }
      catch (Exception ex)
      {
        // Failure returns null, the same as a miss or a locked database.
        queryRow = null;
        MediaPortal.GUI.Library.Log.Error(
          "ProcessVideoThumbBList: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException,
          ex.StackTrace);
      }
      return queryRow;
    }

    #endregion

    #endregion

    #region Picture

    #region whitebalance

    public static whitebalance ProcessWhiteBalance(TypeQueue pQueueItem)
    {
      List<whitebalance> queryResult = null;
      whitebalance queryRow = null;
      whitebalance item = (whitebalance) pQueueItem.Data;

      MediaPortal.GUI.Library.Log.Debug("ProcessWhiteBalance: start itemChange.strWhiteBalance: {0}", item.strWhiteBalance);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            queryResult = (from p in pictureDatabase.whitebalances
              where
                p.strWhiteBalance.ToUpper() == item.strWhiteBalance.ToUpper()
              select p).ToList();
            if (queryResult.Count > 0)
            {
              queryRow = (from p in queryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                pictureDatabase.whitebalances.Remove(queryRow);
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                // Unlike ProcessVideoThumbBList, this adds the queued object itself, so the
                // returned row is the caller's own instance.
                queryRow = item;
                pictureDatabase.whitebalances.Add(queryRow); 
              }
            }
            // Save Changes
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        queryRow = null;
        MediaPortal.GUI.Library.Log.Error("ProcessWhiteBalance: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
          ex.InnerException, ex.StackTrace);
      }

      return queryRow;
    }

    #endregion

    #endregion

    #region writer

    public static writer ProcessWriter(TypeQueue pQueueItem)
    {
      List<writer> queryResult = null;
      writer queryRow = null;
      writer item = (writer) pQueueItem.Data;

      MediaPortal.GUI.Library.Log.Debug("ProcessWriter: start itemChange.strWriter: {0}", item.strWriter);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // Same flow as ProcessWhiteBalance, applied to the writers table of the video database
            // and keyed on strWriter.
            queryResult = (from p in videoDatabase.writers
              where
                p.strWriter.ToUpper() == item.strWriter.ToUpper()
              select p).ToList();
            if (queryResult.Count > 0)
            {
              queryRow = (from p in queryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                videoDatabase.writers.Remove(queryRow);
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                queryRow = item;
                videoDatabase.writers.Add(queryRow);
              }
            }
            // Save Changes
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        queryRow = null;
        MediaPortal.GUI.Library.Log.Error("ProcessWriter: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
          ex.InnerException, ex.StackTrace);
      }

      return queryRow;
    }

    #endregion

    #endregion

    #region Database Queue Thread

    /// <summary>
    /// Runs DeQueueData on the calling thread and catches its failures. A ThreadAbortException is
    /// logged at debug level; any other exception is logged at error level, with only its message.
    /// </summary>
    public static void GetDatabaseQueueThread()
    {
      MediaPortal.GUI.Library.Log.Debug("GUIVideoFiles: GetDatabaseQueueThread: start");
      try
      {
        DeQueueData();
      }
      catch (ThreadAbortException)
      {
        MediaPortal.GUI.Library.Log.Debug("GetDatabaseQueueThread: ThreadAbortException");
      }
      catch (Exception ex)
      {
        MediaPortal.GUI.Library.Log.Error("GetDatabaseQueueThread: {0}", ex.Message);
      }
      MediaPortal.GUI.Library.Log.Debug("GetDatabaseQueueThread: Finished.");
    }

    #endregion
  }
}
