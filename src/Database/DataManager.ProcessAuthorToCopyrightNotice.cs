/*
 * Applies queued add and delete requests to six single-text lookup tables of the picture database.
 * Each method unpacks the entity from the queue item and does nothing when IsDbLocked reports the
 * target database locked. Otherwise it opens a new context into the shared pictureDatabase field
 * inside a using block and looks for an existing row whose text matches, ignoring case. It then
 * removes that row, leaves it as it is, or inserts the queued entity, and calls SaveChanges. The
 * result is the matched or inserted entity, or null when nothing matched, the database was locked
 * or an exception occurred.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using MediaPortal.GUI.Library;

namespace MediaPortal.Database
{
  using Picture = MediaPortal.Picture.Database;

  public partial class DataManager : IDisposable
  {
    #region transaction picture database

    /// <summary>
    /// Returns the stored author whose strAuthor matches ignoring case, the author just added, or
    /// null. Example: an Add item with strAuthor "abc" while "ABC" is stored returns the stored ABC
    /// row and inserts nothing, so Add never creates a second row that differs only in case. A
    /// Delete or Update item with no match returns null and changes nothing.
    /// </summary>
    public static Picture.author ProcessAuthor(TypeQueue pQueueItem)
    {
      List<Picture.author> lstAuthor = null;
      Picture.author newAuthor = null;
      // The cast and the debug log run outside the try block. A Data object of another type, or a
      // null Data, therefore throws to the caller instead of producing a null result.
      Picture.author itemChange = (Picture.author)pQueueItem.Data;

      Log.Debug("ProcessAuthor: start itemChange.strAuthor: {0}", itemChange.strAuthor);

      try
      {
        // When the queue item's database is locked, the method returns null without touching the
        // store, and nothing here retries the item.
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstAuthor = pictureDatabase.authors.Where(p => p.strAuthor.ToUpper() == itemChange.strAuthor.ToUpper()).ToList();
            //Entity already exists?
            if (lstAuthor.Count > 0)
            {
              // Only the first match is used. If the table already holds several rows that differ
              // only in case, the others are neither returned nor removed.
              newAuthor = lstAuthor.First();
              // Transaction is an int, so each enum member is cast before comparing. On Update the
              // found row is returned as read, and no field of itemChange is copied onto it.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.authors.Remove(newAuthor);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newAuthor = itemChange;
              // The caller's own object is added. Because the key is marked DatabaseGenerated
              // None, its idAuthor goes into the insert as given, and the returned entity is the
              // same instance the queue item carried.
              pictureDatabase.authors.Add(newAuthor);
            }
            // SaveChanges runs on every path inside the block, including Update and an unmatched
            // Delete where nothing is pending. A strAuthor over the 128-character StringLength
            // limit fails EF validation here, and the exception lands in the catch.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Resetting the result means that after a failed SaveChanges the caller gets null, not an
        // entity that was never stored or removed.
        newAuthor = null;
        Log.Error("ProcessAuthor: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newAuthor;
    }

    /// <summary>
    /// Same flow as ProcessAuthor, keyed on strByline against the bylines set.
    /// </summary>
    public static Picture.byline ProcessByline(TypeQueue pQueueItem)
    {
      List<Picture.byline> lstByline = null;
      Picture.byline newByline = null;
      Picture.byline itemChange = (Picture.byline)pQueueItem.Data;

      Log.Debug("ProcessByline: start itemChange.strByline: {0}", itemChange.strByline);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstByline = pictureDatabase.bylines.Where(p => p.strByline.ToUpper() == itemChange.strByline.ToUpper()).ToList();
            //Entity already exists?
            if (lstByline.Count > 0)
            {
              newByline = lstByline.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.bylines.Remove(newByline);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newByline = itemChange;
              pictureDatabase.bylines.Add(newByline);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newByline = null;
        Log.Error("ProcessByline: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newByline;
    }

    /// <summary>
    /// Same flow, keyed on strCamera. Deleting a camera here leaves any exifdata.idCamera value
    /// that holds its id unchanged, since nothing in this method touches exifdata.
    /// </summary>
    public static Picture.camera ProcessCamera(TypeQueue pQueueItem)
    {
      List<Picture.camera> lstCamera = null;
      Picture.camera newCamera = null;
      Picture.camera itemChange = (Picture.camera)pQueueItem.Data;

      Log.Debug("ProcessCamera: start itemChange.strCamera: {0}", itemChange.strCamera);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstCamera = pictureDatabase.cameras.Where(p => p.strCamera.ToUpper() == itemChange.strCamera.ToUpper()).ToList();
            //Entity already exists?
            if (lstCamera.Count > 0)
            {
              newCamera = lstCamera.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.cameras.Remove(newCamera);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCamera = itemChange;
              pictureDatabase.cameras.Add(newCamera);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCamera = null;
        Log.Error("ProcessCamera: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCamera;
    }

    /// <summary>
    /// Same flow over the cities set; the set name is an irregular plural, but the entity still
    /// maps to the table city.
    /// </summary>
    public static Picture.city ProcessCity(TypeQueue pQueueItem)
    {
      List<Picture.city> lstCity = null;
      Picture.city newCity = null;
      Picture.city itemChange = (Picture.city)pQueueItem.Data;

      Log.Debug("ProcessCity: start itemChange.strCity: {0}", itemChange.strCity);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstCity = pictureDatabase.cities.Where(p => p.strCity.ToUpper() == itemChange.strCity.ToUpper()).ToList();
            //Entity already exists?
            if (lstCity.Count > 0)
            {
              newCity = lstCity.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.cities.Remove(newCity);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCity = itemChange;
              pictureDatabase.cities.Add(newCity);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCity = null;
        Log.Error("ProcessCity: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCity;
    }

    /// <summary>
    /// Same flow, keyed on strCopyright.
    /// </summary>
    public static Picture.copyright ProcessCopyright(TypeQueue pQueueItem)
    {
      List<Picture.copyright> lstCopyright = null;
      Picture.copyright newCopyright = null;
      Picture.copyright itemChange = (Picture.copyright)pQueueItem.Data;

      Log.Debug("ProcessCopyright: start itemChange.strCopyright: {0}", itemChange.strCopyright);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstCopyright = pictureDatabase.copyrights.Where(p => p.strCopyright.ToUpper() == itemChange.strCopyright.ToUpper()).ToList();
            //Entity already exists?
            if (lstCopyright.Count > 0)
            {
              newCopyright = lstCopyright.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.copyrights.Remove(newCopyright);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCopyright = itemChange;
              pictureDatabase.copyrights.Add(newCopyright);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCopyright = null;
        Log.Error("ProcessCopyright: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCopyright;
    }

    /// <summary>
    /// Same flow, keyed on strCopyrightNotice. This entity allows 512 characters, so longer texts
    /// pass validation here than in the other lookups.
    /// </summary>
    public static Picture.copyrightnotice ProcessCopyrightNotice(TypeQueue pQueueItem)
    {
      List<Picture.copyrightnotice> lstCopyrightNotice = null;
      Picture.copyrightnotice newCopyrightNotice = null;
      Picture.copyrightnotice itemChange = (Picture.copyrightnotice)pQueueItem.Data;

      Log.Debug("ProcessCopyrightNotice: start itemChange.strCopyrightNotice: {0}", itemChange.strCopyrightNotice);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstCopyrightNotice = pictureDatabase.copyrightnotices.Where(p => p.strCopyrightNotice.ToUpper() == itemChange.strCopyrightNotice.ToUpper()).ToList();
            //Entity already exists?
            if (lstCopyrightNotice.Count > 0)
            {
              newCopyrightNotice = lstCopyrightNotice.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.copyrightnotices.Remove(newCopyrightNotice);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCopyrightNotice = itemChange;
              pictureDatabase.copyrightnotices.Add(newCopyrightNotice);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCopyrightNotice = null;
        Log.Error("ProcessCopyrightNotice: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCopyrightNotice;
    }

    #endregion
  }
}
