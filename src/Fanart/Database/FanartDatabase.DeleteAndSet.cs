/*
 * Keeps the fanart tables as in-memory lists on FanartDatabase and mirrors each change to storage
 * by handing DataManager a TypeQueue that names the database, the entity kind, the transaction
 * kind (Add, Update or Delete) and the affected row. The delete and purge methods take a snapshot
 * of matching rows, remove each row from its list and queue a Delete. The Set methods look a row
 * up by its natural key, then either create it with the next id or reuse the stored row, and queue
 * an Add or an Update. ProcessCategories and ProcessProviders are get-or-create helpers built on
 * the Has, Get and Set calls, and every method catches its own exceptions and logs them, with Set
 * and Process returning null on failure. Running DeleteRecordLabelAlbum before DeleteRecordLabel
 * lets the second call find labels whose last album the first one removed.
 */
using System;
using System.Linq;
using System.Data.Entity;
using System.Data.Entity.ModelConfiguration.Conventions;
using MediaPortal.GUI.Library;
using MediaPortal.Database;

namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext
  {
    /// <summary>
    /// Deletes all media items associated with a movie
    /// </summary>
    /// <param name="pMovieId"></param>
    public static void DeleteMediaForMovie(long pMovieId)
    {
      // nIndex is reused for every removal below. The position is found by id, not by reference,
      // so the first list entry with that id is the one removed.
      int nIndex = -1;

      Log.Debug("DeleteMediaForMovie: start pMovieId: {0}", pMovieId);

      try
      {
        // Joins each media row to its category and to that category's parent, and keeps rows whose
        // parent category is named exactly "Movie" (case-sensitive) and whose idKey equals the
        // movie id. ToList takes a snapshot so that mediaList can be changed inside the loop
        // without breaking the enumeration.
        foreach (media item in
          (from p in mediaList
           join s in categoryList on p.idCategory equals s.idCategory
           join t in categoryList on s.idParentCategory equals t.idCategory
           where t.strCategory == "Movie" && p.idKey == pMovieId
           select p).ToList())
        {
          //delete all media related with the movie
          foreach (image imageitem in (from p in imageList
                                       where p.idMedia == item.idMedia
                                       select p).ToList())
          {
            // The images come from a snapshot of imageList itself, so this check normally holds.
            // Each image is removed and its Delete queued ahead of the owning media row's Delete.
            if (imageList.Contains(imageitem))
            {
              nIndex = imageList.FindIndex(delegate(image d) { return d.idImage == imageitem.idImage; });
              imageList.RemoveAt(nIndex);
              DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                             (int)MediaPortal.Database.
                                                                                    Entity.Image,
                                                                             (int)MediaPortal.Database.Transaction.
                                                                                 Delete, imageitem));
            }
          }
          // The media row's Delete is queued even when the row was no longer in mediaList. The
          // image loop above, by contrast, queues a Delete only after a removal.
          if (mediaList.Contains(item))
          {
            nIndex = mediaList.FindIndex(delegate(media d) { return d.idMedia == item.idMedia; });
            mediaList.RemoveAt(nIndex);
          }
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             Media,
                                                                         (int)MediaPortal.Database.
                                                                                Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        // ThreadAbortException is caught separately so an aborted thread is not logged as an
        // error, and the runtime raises it again when that catch block ends. Any other error is
        // logged and stops the loop at the failing row. Rows removed and Deletes queued before
        // that point stay in effect.
        Log.Error("DeleteMediaForMovie: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
                  ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Deletes a MovieCollection
    /// </summary>
    /// <param name="pCollection"></param>
    public static void DeleteMovieCollection(string pCollection)
    {
      int nIndex = -1;

      Log.Debug("DeleteMovieCollection: start pCollection: {0}", pCollection);

      try
      {
        // Names match ignoring case through ToUpper, so "Star Wars" removes a row stored as "STAR
        // WARS", and every matching row is removed, not just the first. A null pCollection or a
        // null stored strName throws once a row is compared, and the error is logged in the catch
        // below.
        foreach (moviecollectionfanart item in
          (from p in movieCollectionFanartList where p.strName.ToUpper() == pCollection.ToUpper() select p).ToList())
        {
          //delete collection
          if (movieCollectionFanartList.Contains(item))
          {
            nIndex =
              movieCollectionFanartList.FindIndex(
                delegate(moviecollectionfanart d) { return d.idMovieCollectionFanart == item.idMovieCollectionFanart; });
            movieCollectionFanartList.RemoveAt(nIndex);
          }
          // A Delete is queued for each matched collection, whether or not the removal above found
          // it in the list.
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             MovieCollectionFanart,
                                                                         (int)MediaPortal.Database.Transaction.
                                                                             Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        Log.Error("DeleteMovieCollection: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
                  ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Purge images and media not related to a movie
    /// </summary>
    public static void PurgeOrphanedMedia()
    {
      int nIndex = -1;

      Log.Debug("PurgeOrphanedMedia: start");

      // The first pass deletes media rows that have no strKey (null or empty), no idKey and no
      // image pointing at them. Rows without keys that still own images are kept.
      try
      {
        //delete media not related with any movie
        foreach (media item in
          (from p in mediaList where string.IsNullOrEmpty(p.strKey) && p.idKey == null && !imageList.Any(w => w.idMedia == p.idMedia) select p).
            ToList())
        {
          if (mediaList.Contains(item))
          {
            nIndex = mediaList.FindIndex(delegate(media d) { return d.idMedia == item.idMedia; });
            mediaList.RemoveAt(nIndex);
          }
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             Media,
                                                                         (int)MediaPortal.Database.
                                                                                Transaction.Delete, item));
        }

        //delete images not have any media
        foreach (image item in (from p in imageList where !mediaList.Any(w => w.idMedia == p.idMedia) select p).ToList())
        {
          // The query for this second pass runs after the first pass has shrunk mediaList, and it
          // removes every image whose idMedia matches no remaining media row. The first pass drops
          // only media that own no images, so this pass finds images whose media row is missing
          // for some other reason.
          if (imageList.Contains(item))
          {
            nIndex = imageList.FindIndex(delegate(image d) { return d.idImage == item.idImage; });
            imageList.RemoveAt(nIndex);
          }
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             Image,
                                                                         (int)MediaPortal.Database.
                                                                                Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        Log.Error("PurgeOrphanedMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message,
                  ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Deletes a param
    /// </summary>
    /// <param name="pParam"></param>
    public static void DeleteParam(string pParam)
    {
      int nIndex = -1;

      Log.Debug("DeleteParam: start");

      try
      {
        // Matching here is exact and case-sensitive on strParam, while SetParam looks params up
        // ignoring case. A param stored as "Theme" is therefore not deleted by
        // DeleteParam("theme").
        foreach (param item in (from p in paramList where p.strParam == pParam select p).ToList())
        {
          if (paramList.Contains(item))
          {
            nIndex = paramList.FindIndex(delegate(param d) { return d.strParam == item.strParam; });
            paramList.RemoveAt(nIndex);
            // Unlike most of the delete methods here, the Delete is queued only when the row was
            // found in paramList and removed.
            DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                           (int)MediaPortal.Database.Entity.
                                                                               Param,
                                                                           (int)MediaPortal.Database.Transaction.
                                                                               Delete, item));
          }
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        Log.Error("DeleteParam: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException,
                  ex.StackTrace);
      }
    }

    /// <summary>
    /// Deletes a record label
    /// </summary>
    public static void DeleteRecordLabel()
    {
      int nIndex = -1;

      Log.Debug("DeleteRecordLabel: start");

      try
      {
        // Takes no argument and removes every record label that no recordlabelalbum row references
        // by idRecordLabel. With an empty recordLabelAlbumList, every label is deleted.
        foreach (recordlabel item in (from p in recordLabelList where !recordLabelAlbumList.Any(s => s.idRecordLabel == p.idRecordLabel) select p).ToList())
        {
          if (recordLabelList.Contains(item))
          {
            nIndex = recordLabelList.FindIndex(delegate(recordlabel d) { return d.idRecordLabel == item.idRecordLabel; });
            recordLabelList.RemoveAt(nIndex);
          }
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             RecordLabel,
                                                                         (int)MediaPortal.Database.Transaction.
                                                                             Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        Log.Error("DeleteRecordLabel: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Deletes a record label album
    /// </summary>
    public static void DeleteRecordLabelAlbum()
    {
      int nIndex = -1;

      Log.Debug("DeleteRecordLabelAlbum: start");

      try
      {
        // An album row is kept only if some media row has both idKey and strKey set and its strKey
        // equals the albumMBId exactly (case-sensitive). Media that carry only a strKey do not
        // keep an album. Albums removed here can leave labels unreferenced, and DeleteRecordLabel
        // then collects those labels.
        foreach (recordlabelalbum item in (from p in recordLabelAlbumList where !mediaList.Any(s => s.strKey == p.albumMBId && s.idKey != null && s.strKey != null) select p).ToList())
        {
          if (recordLabelAlbumList.Contains(item))
          {
            nIndex = recordLabelAlbumList.FindIndex(delegate(recordlabelalbum d) { return d.idRecordLabelAlbum == item.idRecordLabelAlbum; });
            recordLabelAlbumList.RemoveAt(nIndex);
          }
          DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                         (int)MediaPortal.Database.Entity.
                                                                             RecordLabelAlbum,
                                                                         (int)MediaPortal.Database.Transaction.
                                                                             Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        Log.Error("DeleteRecordLabelAlbum: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Stores a category in Database
    /// </summary>
    /// <param name="pCategory">category</param>
    /// <param name="pSubCategory">subcategory</param>
    /// <returns>Category</returns>
    public static category ProcessCategories(string pCategory, string pSubCategory)
    {
      category VCategory = null;
      category VSubCategory = null;
      category VCategoryFinal = null;

      Log.Debug("ProcessCategories: start pCategory: {0} - pSubCategory: {1}", pCategory, pSubCategory);

      try
      {
        // A null, empty or literal "None" category (compared case-sensitively) leaves VCategory
        // null, and the method then returns null without touching the subcategory. Otherwise a
        // top-level category with idParentCategory null is fetched or created.
        if (!string.IsNullOrEmpty(pCategory) && pCategory != "None")
        {
          if (HasCategory(pCategory, null))
            VCategory = GetCategory(pCategory, null);
          else
          {
            VCategory = new category();
            VCategory.strCategory = pCategory;
            VCategory.idParentCategory = null;
            VCategory = SetCategory(VCategory);
          }
        }
        // The subcategory is handled only when both names are usable. Example: ("Music", "Artist")
        // with neither stored creates "Music" with a null parent and, say, id 4, then creates
        // "Artist" with idParentCategory 4 and returns the "Artist" row.
        if (!string.IsNullOrEmpty(pCategory) && pCategory != "None" && !string.IsNullOrEmpty(pSubCategory) && pSubCategory != "None")
        {
          if (HasCategory(pCategory, pSubCategory))
            VSubCategory = GetCategory(pCategory, pSubCategory);
          else
          {
            VSubCategory = new category();
            VSubCategory.strCategory = pSubCategory;
            // If VCategory is null here, for instance because SetCategory returned null above,
            // reading idCategory throws. The catch below then logs the error and the method
            // returns null.
            VSubCategory.idParentCategory = VCategory.idCategory;
            VSubCategory = SetCategory(VSubCategory);
          }
        }
        // The most specific category wins: the subcategory when one was resolved, otherwise the
        // top-level one. For example, ("Music", "None") returns the "Music" row.
        if (VSubCategory != null)
            VCategoryFinal = VSubCategory;
        else
            VCategoryFinal = VCategory;
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        // A null return signals failure to callers. Any exception raised inside the try ends here.
        VCategoryFinal = null;
        Log.Error("ProcessCategories: exception err:{0} - inner: {1} - stack:{2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VCategoryFinal;
    }

    /// <summary>
    /// Stores a provider in Database
    /// </summary>
    /// <param name="pProvider">provider</param>
    /// <returns>Provider</returns>
    public static provider ProcessProviders(string pProvider)
    {
      provider VProvider = null;

      Log.Debug("ProcessProviders: start pCategory: {0}", pProvider);

      try
      {
        // Get-or-create by provider name. SetProvider matches names ignoring case and assigns the
        // id. A null return means a lookup or SetProvider failed.
        if (HasProvider(pProvider))
          VProvider = GetProvider(pProvider);
        else
        {
          VProvider = new provider();
          VProvider.strProvider = pProvider;
          VProvider = SetProvider(VProvider);
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VProvider = null;
        Log.Error("ProcessProviders: exception err:{0} - inner: {1} - stack:{2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VProvider;
    }

    /// <summary>
    /// Inserts or updates a record in table blacklist
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static blacklist SetBlacklist(blacklist pItem)
    {
      int nIndex = -1;
      blacklist VItem = null;
      int nTransaction = -1;

      Log.Debug("SetBlacklist: start pItem.strOnlineName: {0} - pItem.strFilename: {1}",
                pItem.strOnlineName, pItem.strFilename);

      try
      {
        // Blacklist entries are keyed by strOnlineName, ignoring case. A null strOnlineName on
        // either side throws, and the method then returns null.
        VItem = blacklistList.Find(delegate(blacklist d)
        { return d.strOnlineName.ToUpper() == pItem.strOnlineName.ToUpper(); });

        if (VItem == null)
        {
          VItem = new blacklist();
          // The new id is the current maximum plus one. An empty list yields 1, and ids {1, 2, 5}
          // yield 6. Gaps left by deletions are not reused, and any id set on pItem is ignored.
          VItem.idBlacklist = blacklistList.Any() ? blacklistList.Max(q => q.idBlacklist) : 0;
          VItem.idBlacklist += 1;
          VItem.strOnlineName = pItem.strOnlineName;
          VItem.strFilename = pItem.strFilename;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          // On a match nothing is copied from pItem, so a different strFilename is not stored. The
          // existing entry is still written back and queued as an Update.
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          blacklistList.Add(VItem);
        }
        else
        {
          // VItem is the object taken from the list, so this assignment puts the same reference
          // back into its own slot.
          nIndex = blacklistList.FindIndex(delegate(blacklist d) { return d.idBlacklist == VItem.idBlacklist; });
          blacklistList[nIndex] = VItem;
        }

        // The queued row is VItem, the list's own object, not pItem. Later changes to the returned
        // object therefore also change the cached list entry.
        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.
                                                                           Blacklist, nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetBlacklist: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table category
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static category SetCategory(category pItem)
    {
      int nIndex = -1;
      category VItem = null;
      int nTransaction = -1;

      Log.Debug("SetCategory: start pItem.idParentCategory: {0} - pItem.strCategory: {1}", pItem.idParentCategory,
                pItem.strCategory);

      try
      {
        // Categories are unique per parent: the key is idParentCategory plus the name, ignoring
        // case. So "Artist" under "Music" and "Artist" under another parent are separate rows. Two
        // null parents compare equal under lifted nullable equality, which is how top-level
        // categories match each other.
        VItem = categoryList.Find(delegate(category d)
        {
          return d.idParentCategory == pItem.idParentCategory && d.strCategory.ToUpper() == pItem.strCategory.ToUpper();
        });

        if (VItem == null)
        {
          VItem = new category();
          // Same id scheme as the other Set methods: the maximum plus one, so an empty
          // categoryList starts at 1.
          VItem.idCategory = categoryList.Any() ? categoryList.Max(q => q.idCategory) : 0;
          VItem.idCategory += 1;
          VItem.idParentCategory = pItem.idParentCategory;
          VItem.strCategory = pItem.strCategory;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          categoryList.Add(VItem);
        }
        else
        {
          // The slot is found by parent and id, and the matched entry already has both, so this is
          // the entry's own position.
          nIndex = categoryList.FindIndex(delegate(category d)
          {
            return d.idParentCategory == pItem.idParentCategory && d.idCategory == VItem.idCategory;
          });
          categoryList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.
                                                                           Category, nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetCategory: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table dimension
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static dimension SetDimension(dimension pItem)
    {
      int nIndex = -1;
      dimension VItem = null;
      int nTransaction = -1;

      Log.Debug("SetDimension: start pItem.iHeight: {0} - pItem.iWidth: {1}", pItem.iHeight, pItem.iWidth);

      try
      {
        // Dimensions are keyed by exact height and width. A match has no other field to change but
        // is still re-queued as an Update.
        VItem = dimensionList.Find(delegate(dimension d) { return d.iHeight == pItem.iHeight && d.iWidth == pItem.iWidth; });

        if (VItem == null)
        {
          VItem = new dimension();
          VItem.idDimension = dimensionList.Any() ? dimensionList.Max(q => q.idDimension) : 0;
          VItem.idDimension += 1;
          VItem.iHeight = pItem.iHeight;
          VItem.iWidth = pItem.iWidth;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          dimensionList.Add(VItem);
        }
        else
        {
          nIndex = dimensionList.FindIndex(delegate(dimension d) { return d.idDimension == VItem.idDimension; });
          dimensionList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.
                                                                           Dimension, nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetDimension: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table image
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static image SetImage(image pItem)
    {
      int nIndex = -1;
      image VItem = null;
      int nTransaction = -1;

      Log.Debug("SetImage: start pItem.idMedia: {0} - pItem.strFilename: {1}", pItem.idMedia, pItem.strFilename);

      try
      {
        // Images are keyed by the owning media plus the filename, ignoring case. The same file
        // under two media rows is therefore stored twice.
        VItem = imageList.Find(delegate(image d)
                               { return d.idMedia == pItem.idMedia && d.strFilename.ToUpper() == pItem.strFilename.ToUpper(); });

        if (VItem == null)
        {
          VItem = new image();
          VItem.idImage = imageList.Any() ? imageList.Max(q => q.idImage) : 0;
          VItem.idImage += 1;
          VItem.idMedia = pItem.idMedia;
          VItem.strFilename = pItem.strFilename;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        // Ratio, dimension and source path are copied on both paths, so a repeat call with the
        // same media and filename updates these fields. On the update path VItem is the list's own
        // object, so the cached entry changes before it is queued.
        VItem.idRatio = pItem.idRatio;

        VItem.idDimension = pItem.idDimension;
        VItem.strSourcePath = pItem.strSourcePath;

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          imageList.Add(VItem);
        }
        else
        {
          nIndex = imageList.FindIndex(delegate(image d) { return d.idImage == VItem.idImage; });
          imageList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.Image,
                                                                       nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetImage: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table media
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static media SetMedia(media pItem)
    {
      int nIndex = -1;
      media VItem = null;
      int nTransaction = -1;

      Log.Debug("SetMedia: start pItem.idProvider: {0} - pItem.idCategory: {1} - pItem.idKey: {2} - pItem.strKey: {3}",
                pItem.idProvider, pItem.idCategory, pItem.idKey, pItem.strKey);

      try
      {
        // A media row's identity is provider, category, idKey and strKey together. strKey matches
        // ignoring case, two null strKeys match, and a null never matches a value. Example:
        // provider 2, category 5, idKey null, strKey "abc" matches a stored row with strKey "ABC".
        VItem = mediaList.Find(delegate(media d)
        {
          return d.idProvider == pItem.idProvider && d.idCategory == pItem.idCategory && d.idKey == pItem.idKey && ((d.strKey == null && pItem.strKey == null) || (d.strKey != null && pItem.strKey != null && d.strKey.ToUpper() == pItem.strKey.ToUpper()));
        });

        if (VItem == null)
        {
          VItem = new media();
          VItem.idMedia = mediaList.Any() ? mediaList.Max(q => q.idMedia) : 0;
          VItem.idMedia += 1;
          VItem.idProvider = pItem.idProvider;
          VItem.idCategory = pItem.idCategory;
          VItem.idKey = pItem.idKey;
          VItem.strKey = pItem.strKey;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        // The flags, last-access value and timestamp are always taken from pItem. A caller
        // updating a row must therefore pass all of them, not only the one it means to change.
        VItem.isAvailableRandom = pItem.isAvailableRandom;

        VItem.isEnabled = pItem.isEnabled;

        VItem.isProtected = pItem.isProtected;

        VItem.strLastAccess = pItem.strLastAccess;

        VItem.strTimestamp = pItem.strTimestamp;
        Log.Debug("SetMedia: nTransaction: {0}", nTransaction);
        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          mediaList.Add(VItem);
        }
        else
        {
          // The same identity test as the Find above locates the slot, so this lands on the first
          // matching row, which is VItem itself.
          nIndex = mediaList.FindIndex(delegate(media d)
          {
            return d.idProvider == pItem.idProvider && d.idCategory == pItem.idCategory && d.idKey == pItem.idKey && ((d.strKey == null && pItem.strKey == null) || (d.strKey != null && pItem.strKey != null && d.strKey.ToUpper() == pItem.strKey.ToUpper()));
          });
          mediaList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.Media,
                                                                       nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table moviecollectionfanart
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static moviecollectionfanart SetMovieCollectionFanart(moviecollectionfanart pItem)
    {
      int nIndex = -1;
      moviecollectionfanart VItem = null;
      int nTransaction = -1;

      Log.Debug("SetMovieCollectionFanart: start pItem.strName: {0}", pItem.strName);

      try
      {
        // Collections are keyed by name, ignoring case. On a match only strTimestamp is refreshed.
        VItem = movieCollectionFanartList.Find(delegate(moviecollectionfanart d)
                                              { return d.strName.ToUpper() == pItem.strName.ToUpper(); });

        if (VItem == null)
        {
          VItem = new moviecollectionfanart();
          VItem.idMovieCollectionFanart = movieCollectionFanartList.Any() ? movieCollectionFanartList.Max(q => q.idMovieCollectionFanart) : 0;
          VItem.idMovieCollectionFanart += 1;
          VItem.strName = pItem.strName;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        VItem.strTimestamp = pItem.strTimestamp;

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          movieCollectionFanartList.Add(VItem);
        }
        else
        {
          // This Set method checks for a missing position, so -1 skips the write-back instead of
          // throwing. The Update is queued either way.
          nIndex = movieCollectionFanartList.FindIndex(delegate(moviecollectionfanart d) { return d.strName.ToUpper() == pItem.strName.ToUpper(); });
          if (nIndex != -1)
            movieCollectionFanartList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.
                                                                           MovieCollectionFanart, nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetMovieCollectionFanart: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table param
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static param SetParam(param pItem)
    {
      int nIndex = -1;
      param VItem = null;
      int nTransaction = -1;

      Log.Debug("SetParam: start pItem.strParam: {0} - pItem.strValue: {1}", pItem.strParam, pItem.strValue);

      try
      {
        // Params have no numeric id: the name, ignoring case, is the key. A new param keeps the
        // caller's spelling of the name.
        VItem = paramList.Find(delegate(param d) { return d.strParam.ToUpper() == pItem.strParam.ToUpper(); });

        if (VItem == null)
        {
          VItem = new param();
          VItem.strParam = pItem.strParam;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        // strValue is the only column taken from pItem on an update.
        VItem.strValue = pItem.strValue;

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          paramList.Add(VItem);
        }
        else
        {
          nIndex = paramList.FindIndex(delegate(param d) { return d.strParam.ToUpper() == pItem.strParam.ToUpper(); });
          paramList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.Param,
                                                                       nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetParam: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }

    /// <summary>
    /// Inserts or updates a record in table provider
    /// </summary>
    /// <param name="pItem"></param>
    /// <returns></returns>
    public static provider SetProvider(provider pItem)
    {
      int nIndex = -1;
      provider VItem = null;
      int nTransaction = -1;

      Log.Debug("SetParam: start pItem.strParam: {0}", pItem.strProvider);

      try
      {
        // Providers are keyed by name, ignoring case. A match is re-queued unchanged as an Update,
        // and the stored row is returned with its id.
        VItem = providerList.Find(delegate(provider d) { return d.strProvider.ToUpper() == pItem.strProvider.ToUpper(); });

        if (VItem == null)
        {
          VItem = new provider();
          // New provider ids follow the maximum-plus-one scheme, so the first provider gets id 1.
          VItem.idProvider = providerList.Any() ? providerList.Max(q => q.idProvider) : 0;
          VItem.idProvider += 1;
          VItem.strProvider = pItem.strProvider;
          nTransaction = (int)MediaPortal.Database.Transaction.Add;
        }
        else
        {
          nTransaction = (int)MediaPortal.Database.Transaction.Update;
        }

        if (nTransaction == (int)MediaPortal.Database.Transaction.Add)
        {
          providerList.Add(VItem);
        }
        else
        {
          nIndex = providerList.FindIndex(delegate(provider d) { return d.idProvider == VItem.idProvider; });
          providerList[nIndex] = VItem;
        }

        DataManager.EnQueueData(new MediaPortal.Database.TypeQueue(null, (int)ClientDatabase.FanartDatabase,
                                                                       (int)MediaPortal.Database.Entity.
                                                                           Provider, nTransaction, VItem));

      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception ex)
      {
        VItem = null;
        Log.Error("SetProvider: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return VItem;
    }
  }
}
