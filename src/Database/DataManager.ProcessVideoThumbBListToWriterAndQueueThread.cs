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

    public static videothumbblist ProcessVideoThumbBList(TypeQueue pQueueItem)
    {
      List<videothumbblist> queryQueryResult = null;
      videothumbblist queryQueryRow = null;
      videothumbblist item = (videothumbblist) pQueueItem.Data;
      int findCacheIndex = -1;

      MediaPortal.GUI.Library.Log.Debug("ProcessVideoThumbBList: start itemChange.strPath: {0}", item.strPath);
      try
      {
        if (!WaitForDbToBeUnlocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            queryQueryResult = (from p in videoDatabase.videothumbblists
              where
                p.strPath.ToUpper() == item.strPath.ToUpper()
              select p).ToList();
            if (queryQueryResult.Count > 0)
            {
              queryQueryRow = (from p in queryQueryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                videoDatabase.videothumbblists.Remove(queryQueryRow);
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                queryQueryRow = new videothumbblist();
                queryQueryRow.strPath = item.strPath;
                queryQueryRow.strExpires = item.strExpires;
                queryQueryRow.strFileDate = item.strFileDate;
                queryQueryRow.strFileSize = item.strFileSize;
                videoDatabase.videothumbblists.Add(queryQueryRow);
              }
            }
            // Save Changes
            videoDatabase.SaveChanges();

            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              VideoDatabase.videoThumbBListList.RemoveAll(d => d.strPath == item.strPath);
            }
            else if (VideoDatabase.videoThumbBListList.Exists(d => d.strPath == item.strPath))
            {
              findCacheIndex = VideoDatabase.videoThumbBListList.FindIndex(
                delegate (videothumbblist d) { return d.strPath == item.strPath; });
              VideoDatabase.videoThumbBListList[findCacheIndex] = queryQueryRow;
            }
            else if (queryQueryRow != null)
            {
              VideoDatabase.videoThumbBListList.Add(queryQueryRow);
            }
          }
        }
      }
      catch (Exception ex)
      {
        queryQueryRow = null;
        MediaPortal.GUI.Library.Log.Error(
          "ProcessVideoThumbBList: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException,
          ex.StackTrace);
      }
      return queryQueryRow;
    }

    #endregion

    #endregion

    #region Picture

    #region whitebalance

    public static whitebalance ProcessWhiteBalance(TypeQueue pQueueItem)
    {
      List<whitebalance> queryQueryResult = null;
      whitebalance queryQueryRow = null;
      whitebalance item = (whitebalance) pQueueItem.Data;

      MediaPortal.GUI.Library.Log.Debug("ProcessWhiteBalance: start itemChange.strWhiteBalance: {0}", item.strWhiteBalance);
      try
      {
        if (!WaitForDbToBeUnlocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            queryQueryResult = (from p in pictureDatabase.whitebalances
              where
                p.strWhiteBalance.ToUpper() == item.strWhiteBalance.ToUpper()
              select p).ToList();
            if (queryQueryResult.Count > 0)
            {
              queryQueryRow = (from p in queryQueryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                pictureDatabase.whitebalances.Remove(queryQueryRow);
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                queryQueryRow = item;
                pictureDatabase.whitebalances.Add(queryQueryRow); 
              }
            }
            // Save Changes
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        queryQueryRow = null;
        MediaPortal.GUI.Library.Log.Error("ProcessWhiteBalance: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
          ex.InnerException, ex.StackTrace);
      }

      return queryQueryRow;
    }

    #endregion

    #endregion

    #region writer

    public static writer ProcessWriter(TypeQueue pQueueItem)
    {
      List<writer> queryQueryResult = null;
      writer queryQueryRow = null;
      writer item = (writer) pQueueItem.Data;

      MediaPortal.GUI.Library.Log.Debug("ProcessWriter: start itemChange.strWriter: {0}", item.strWriter);
      try
      {
        if (!WaitForDbToBeUnlocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            queryQueryResult = (from p in videoDatabase.writers
              where
                p.strWriter.ToUpper() == item.strWriter.ToUpper()
              select p).ToList();
            if (queryQueryResult.Count > 0)
            {
              queryQueryRow = (from p in queryQueryResult select p).First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
                videoDatabase.writers.Remove(queryQueryRow);
            }
            else
            {
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                queryQueryRow = item;
                videoDatabase.writers.Add(queryQueryRow);
              }
            }
            // Save Changes
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        queryQueryRow = null;
        MediaPortal.GUI.Library.Log.Error("ProcessWriter: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
          ex.InnerException, ex.StackTrace);
      }

      return queryQueryRow;
    }

    #endregion

    #endregion

    #region Database Queue Thread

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
