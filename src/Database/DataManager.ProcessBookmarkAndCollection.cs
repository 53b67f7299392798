/*
 * Applies queued add and delete requests to the video database's bookmark and collection tables.
 * Both methods follow the picture lookup pattern: skip when the database is locked, open a context
 * into the shared videoDatabase field, match an existing row, then remove it or insert the queued
 * entity and save. ProcessBookmark first turns a movie file name carried in the queue item into a
 * movie id, because bookmarks are matched by movie id and time rather than by text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MediaPortal.GUI.Library;

namespace MediaPortal.Database
{
  using Video = MediaPortal.Video.Database;

  public partial class DataManager : IDisposable
  {
    #region transaction video database

    /// <summary>
    /// Returns the stored bookmark for the same movie and time, or the newly added one. It returns
    /// null when the database is locked, when a Delete or Update finds no match, or when an
    /// exception is caught.
    /// </summary>
    public static Video.bookmark ProcessBookmark(TypeQueue pQueueItem)
    {
      List<Video.movie> lstMovie = null;
      List<Video.bookmark> lstBookmark = null;
      Video.bookmark newBookmark = null;
      Video.bookmark itemChange = (Video.bookmark)pQueueItem.Data;

      Log.Debug("ProcessBookmark: start itemChange.idMovie: {0} - itemChange.fTime: {1} - pQueueItem.ForeignKeyName: {2}", itemChange.idMovie, itemChange.fTime, pQueueItem.ForeignKeyName);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (videoDatabase = ConnectVideo())
          {
            //Resolve the movie file name to its id
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // The file name is compared ignoring case, and only the first matching movie is
              // used. When none matches, itemChange keeps the idMovie it arrived with.
              lstMovie = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (lstMovie.Count > 0)
              {
                // This writes into the queued object itself, so the caller sees the resolved id
                // even if the later save fails.
                itemChange.idMovie = lstMovie[0].idMovie;
              }
            }

            //Verify entity exists in database
            lstBookmark = videoDatabase.bookmarks.Where(p => p.idMovie == itemChange.idMovie && p.fTime == itemChange.fTime).ToList();
            //Entity already exists?
            if (lstBookmark.Count > 0)
            {
              // The match uses exact equality on fTime as well as idMovie. A time that differs by
              // any fraction finds no row, and an Add then inserts a second bookmark for that
              // movie.
              newBookmark = lstBookmark.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                videoDatabase.bookmarks.Remove(newBookmark);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newBookmark = itemChange;
              videoDatabase.bookmarks.Add(newBookmark);
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newBookmark = null;
        Log.Error("ProcessBookmark: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newBookmark;
    }

    /// <summary>
    /// Same flow for collections, matched on strCollection ignoring case in the video context.
    /// </summary>
    public static Video.collection ProcessCollection(TypeQueue pQueueItem)
    {
      List<Video.collection> lstCollection = null;
      Video.collection newCollection = null;
      Video.collection itemChange = (Video.collection)pQueueItem.Data;

      Log.Debug("ProcessCollection: start itemChange.strCollection: {0}", itemChange.strCollection);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (videoDatabase = ConnectVideo())
          {
            //Verify entity exists in database
            lstCollection = videoDatabase.collections.Where(p => p.strCollection.ToUpper() == itemChange.strCollection.ToUpper()).ToList();
            //Entity already exists?
            if (lstCollection.Count > 0)
            {
              newCollection = lstCollection.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                videoDatabase.collections.Remove(newCollection);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCollection = itemChange;
              videoDatabase.collections.Add(newCollection);
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCollection = null;
        Log.Error("ProcessCollection: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCollection;
    }

    #endregion
  }
}
