/*
 * Answers lookup and delete requests for the fanart store, mostly against static in-memory lists
 * (media, images, categories, providers and so on) that the class keeps as a cache of the
 * database. Query methods search those lists with case-insensitive string matches or id matches.
 * Delete methods take items out of the lists first, then queue a matching delete for DataManager
 * to apply to the database later, so the cache changes before the database does. Only the
 * record-label readers without parameters open their own database context through ConnectFanart.
 * Every method catches its own exceptions and turns them into a logged error plus a false, null or
 * no-op result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Data;
using System.Data.Entity;
using System.Data.SQLite;
using System.Linq.Expressions;
using MediaPortal.GUI.Library;
using MediaPortal.Database;
using MediaPortal.Util;

namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext, IDisposable
  {
    #region RecordLabels

    /// <summary>
    /// Builds one TypeRecordLabel per label/album pairing whose label timestamp sorts before the
    /// cutoff string. Returns null, not an empty list, when anything throws, so callers must check
    /// for null separately from "nothing found".
    /// </summary>
    public static List<TypeRecordLabel> GetRecordLabels(string pDateTwoWeeksAgo)
    {
      List<TypeRecordLabel> recordlabels = new List<TypeRecordLabel>();
      TypeRecordLabel recordlabel = null;
      try
      {
        // Timestamps are compared as plain strings, so the cutoff works only when both values use
        // the same year-first, zero-padded layout; a label with no album rows is dropped by the
        // inner join.
        foreach (var joined in from p in recordLabelAlbumList
                               join s in recordLabelList on p.idRecordLabel equals s.idRecordLabel
                               where String.Compare(s.strTimestamp, pDateTwoWeeksAgo) == -1
                               select new { p, s })
        {
          recordlabel = new TypeRecordLabel(joined.s.idRecordLabel, joined.p.idRecordLabelAlbum, joined.s.MBId, joined.s.strName, 
                                            joined.p.albumMBId, joined.s.strTimestamp);
          recordlabels.Add(recordlabel);
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        recordlabels = null;
        Log.Error("GetRecordLabels: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return recordlabels;
    }
    
    /// <summary>
    /// Returns the cached labels that no longer have any album row. The nested Any runs over the
    /// whole album list once for each label.
    /// </summary>
    public static List<recordlabel> GetOldRecordLabels()
    {
      List<recordlabel> recordlabels = null;
      try
      {
        recordlabels = recordLabelList.Where(p => !recordLabelAlbumList.Any(s => s.idRecordLabel == p.idRecordLabel)).ToList();
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        recordlabels = null;
        Log.Error("GetRecordLabels: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return recordlabels;
    }
    
    /// <summary>
    /// Reads straight from the database through a fresh context instead of the cached lists, sorted
    /// by MBId; Select(p =&gt; p) leaves the rows unchanged.
    /// </summary>
    public static List<recordlabel> GetRecordLabels()
    {
      List<recordlabel> recordlabels = new List<recordlabel>();
      try
      {
        // The using block disposes the context, so the query must be run by ToList before the
        // block closes.
        using (FanartDatabase fanartDatabase = ConnectFanart())
        {
          recordlabels = fanartDatabase.recordlabels.Select(p => p).OrderBy(o => o.MBId).ToList();
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        recordlabels = null;
        Log.Error("GetRecordLabels: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return recordlabels;
    }
    
    /// <summary>
    /// Same pattern as the label reader above, for the album rows, sorted by album MBId.
    /// </summary>
    public static List<recordlabelalbum> GetRecordLabelAlbums()
    {
      List<recordlabelalbum> recordlabelalbums = new List<recordlabelalbum>();
      try
      {
        using (FanartDatabase fanartDatabase = ConnectFanart())
        {
          recordlabelalbums = fanartDatabase.recordlabelalbums.Select(p => p).OrderBy(o => o.albumMBId).ToList();
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        recordlabelalbums = null;
        Log.Error("GetRecordLabelAlbums: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return recordlabelalbums;
    }
    
    #endregion

    #region Queries
    
    /// <summary>
    /// Matches the online name without regard to case by upper-casing both sides. A null name on
    /// either side throws inside Find, which is caught and reported as false.
    /// </summary>
    public static bool HasBlacklist(string pOnlineName)
    {
      bool isFound = false;
      Log.Debug("HasBlacklist: start pOnlineName: {0}", pOnlineName);
      try
      {
        if (blacklistList.Find(delegate(blacklist d)
        {
          return (d.strOnlineName.ToUpper() == pOnlineName.ToUpper());
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasBlacklist: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasBlacklist: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Only top-level categories count here, meaning rows whose idParentCategory is null; a
    /// subcategory with the same name is not matched.
    /// </summary>
    public static bool HasCategory(string pCategory)
    {
      bool isFound = false;
      Log.Debug("HasCategory: start pCategory: {0} - pSubCategory: {1}", pCategory);
      try
      {
        if (categoryList.Find(delegate(category d)
        {
          return (d.idParentCategory == null && d.strCategory.ToUpper() == pCategory.ToUpper());
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasCategory: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasCategory: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Empty or "None" as the subcategory means only the top-level category is checked. Otherwise
    /// the parent is found first and its id is used to find the child; for example with ("Music",
    /// "Artist") and Music stored as id 5, the call is true only if a row named Artist has
    /// idParentCategory 5.
    /// </summary>
    public static bool HasCategory(string pCategory, string pSubCategory)
    {
      bool isFound = false;
      category categoryitem = null;
      try
      {
        if (String.IsNullOrEmpty(pSubCategory) || pSubCategory == "None")
        {
          categoryitem = categoryList.Find(delegate(category d)
          {
            return (d.idParentCategory == null && d.strCategory.ToUpper() == pCategory.ToUpper());
          });
        }
        else
        {
          categoryitem = categoryList.Find(delegate(category d)
          {
            return (d.idParentCategory == null && d.strCategory.ToUpper() == pCategory.ToUpper());
          });
          if (categoryitem != null)
          {
            categoryitem = categoryList.Find(delegate(category d)
            {
              // The lambda reads categoryitem while that same variable is being reassigned to the
              // result; Find finishes before the assignment, so the parent's id is used throughout
              // the search.
              return (d.idParentCategory == categoryitem.idCategory && d.strCategory.ToUpper() == pSubCategory.ToUpper());
            });
          }
        }
        if (categoryitem != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasCategory: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      return isFound;
    }

    /// <summary>
    /// Looks up a dimension by its primary key only.
    /// </summary>
    public static bool HasDimension(long pDimensionId)
    {
      bool isFound = false;
      Log.Debug("HasDimension: start pDimensionId: {0}", pDimensionId);
      try
      {
        if (dimensionList.Find(delegate(dimension d)
        {
          return (d.idDimension == pDimensionId);
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasDimension: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasDimension: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Requires both height and width to match exactly; the same pair in swapped order does not
    /// match.
    /// </summary>
    public static bool HasDimension(int pHeight, int pWidth)
    {
      bool isFound = false;
      Log.Debug("HasDimension: start pHeight: {0} - pWidth: {1}", pHeight, pWidth);
      try
      {
        if (dimensionList.Find(delegate(dimension d)
        {
          return (d.iHeight == pHeight && d.iWidth == pWidth);
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasDimension: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasDimension: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Filename comparison ignores case, so any upper/lower-case spelling of a stored path counts
    /// as found.
    /// </summary>
    public static bool HasImage(string pFilename)
    {
      bool isFound = false;
      try
      {
        if (imageList.Find(delegate(image d)
        {
          return (d.strFilename.ToUpper() == pFilename.ToUpper());
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasImage: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      return isFound;
    }

    /// <summary>
    /// Like the filename check above, but the image must also belong to the given media id.
    /// </summary>
    public static bool HasImage(long pMediaId, string pFilename)
    {
      bool isFound = false;
      Log.Debug("HasImage: start pMediaId: {0} - pFilename: {1}", pMediaId, pFilename);
      try
      {
        if (imageList.Find(delegate(image d)
        {
          return (d.idMedia == pMediaId && d.strFilename.ToUpper() == pFilename.ToUpper());
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasImage: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasImage: return isFound: {0}", isFound);
      return isFound;
    }

    public static bool HasMedia(long pMediaId)
    {
      bool isFound = false;
      Log.Debug("HasMedia: start pFilename: {0}", pMediaId);
      try
      {
        if (mediaList.Find(delegate(media d)
        {
          return (d.idMedia == pMediaId);
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasMedia: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasMedia: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// A media row counts only if it has at least one image, because the first step is an inner
    /// join with the images. The provider name and category name are compared without regard to
    /// case.
    /// </summary>
    public static bool HasMedia(string pProvider, string pCategory, long? pKey, string pstrKey)
    {
      bool isFound = false;
      Log.Debug("HasMedia: start pProvider: {0} - pCategory: {1} - pKey: {2} - pstrKey: {3}", pProvider, pCategory, pKey, pstrKey);
      try
      {
        var joined = (from p in mediaList
                      join s in imageList on p.idMedia equals s.idMedia
                      select new { p, s })
                      .Join(providerList,
                            a => a.p.idProvider,
                            t => t.idProvider,
                            (a, t) => new { a, t })
                      .Join(categoryList,
                            a => a.a.p.idCategory,
                            u => (long?)u.idCategory,
                            (a, u) => new { a, u })
                      .Where(a => a.a.t.strProvider.ToUpper() == pProvider.ToUpper() &&
                                  a.u.strCategory.ToUpper() == pCategory.ToUpper() &&
                                  a.a.a.p.idKey == pKey &&
                                 (pstrKey == null || (pstrKey != null && a.a.a.p.strKey != null && a.a.a.p.strKey.ToUpper() == pstrKey.ToUpper())))
                      .Select(a => a.a.a.p);

        // ToList runs the whole join and counts every match, even though a single match is enough.
        if (joined.ToList().Count > 0)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasMedia: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasMedia: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Contains is a case-sensitive substring test, so a short version string can match any
    /// parameter name that includes it.
    /// </summary>
    public static bool HasParam(string pVersion)
    {
      bool isFound = false;
      Log.Debug("HasParam: start pVersion: {0}", pVersion);
      try
      {
        if (paramList.Find(delegate(param d)
        {
          return (d.strParam.Contains(pVersion));
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasParam: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasParam: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Both strValue and pValue are parsed as DateTime. If a row whose name matches holds a value
    /// that cannot be parsed, it throws before any later row is checked, and the whole call returns
    /// false.
    /// </summary>
    public static bool HasParam(string pVersion, string pValue)
    {
      bool isFound = false;
      Log.Debug("HasParam: start pVersion: {0} - pValue: {1}", pVersion, pValue);
      try
      {
        if (paramList.Find(delegate(param d)
        {
          return (d.strParam.Contains(pVersion) && Convert.ToDateTime(d.strValue) >= Convert.ToDateTime(pValue));
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasParam: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasParam: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Case-insensitive provider name lookup; a provider row with a null name makes Find throw,
    /// which ends up as false.
    /// </summary>
    public static bool HasProvider(string pProvider)
    {
      bool isFound = false;
      try
      {
        if (providerList.Find(delegate(provider d)
        {
          return (d.strProvider.ToUpper() == pProvider.ToUpper());
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasProvider: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      return isFound;
    }

    /// <summary>
    /// Looks up a ratio by its primary key.
    /// </summary>
    public static bool HasRatio(long pRatioId)
    {
      bool isFound = false;
      Log.Debug("HasRatio: start pRatioId: {0}", pRatioId);
      try
      {
        if (ratioList.Find(delegate(ratio d)
        {
          return (d.idRatio == pRatioId);
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasRatio: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasRatio: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Uses exact double equality, so a stored ratio of 1.7777 does not match 1.7778; the caller
    /// must pass the same value that was stored.
    /// </summary>
    public static bool HasRatio(double pRatio)
    {
      bool isFound = false;
      Log.Debug("HasRatio: start pRatio: {0}", pRatio);
      try
      {
        if (ratioList.Find(delegate(ratio d)
        {
          return (d.iRatio == pRatio);
        }) != null)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("HasRatio: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("HasRatio: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// True when any media row marked isProtected has an image whose filename matches, ignoring
    /// case. Media without images can never be reported as protected.
    /// </summary>
    public static bool IsMediaProtected(string pFilename)
    {
      bool isFound = false;
      Log.Debug("IsMediaProtected: start pFilename: {0}", pFilename);
      try
      {
        var joined = (from p in mediaList
                      join s in imageList on p.idMedia equals s.idMedia
                      select new { p, s })
                      .Where(a => a.p.isProtected == true && a.s.strFilename.ToUpper() == pFilename.ToUpper())
                      .Select(a => a.p);

        if (joined.ToList().Count > 0)
        {
          isFound = true;
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        isFound = false;
        Log.Error("IsMediaProtected: exception err:{0} stack:{1}", exc.Message, exc.StackTrace);
      }
      Log.Debug("IsMediaProtected: return isFound: {0}", isFound);
      return isFound;
    }

    #endregion

    #region Deletes

    /// <summary>
    /// Empties the cached blacklist and queues one delete per entry for the database.
    /// </summary>
    public static void DeleteBlacklist()
    {
      int itemIndex = -1;
      Log.Debug("DeleteBlacklist: start");
      try
      {
        // The loop walks a ToList snapshot because RemoveAt changes blacklistList, and enumerating
        // the live list while removing from it would throw.
        foreach (blacklist item in blacklistList.Select(p => p).ToList())
        {
          if (blacklistList.Contains(item))
          {
            // Removal goes through the id, so if two entries share an id, the first one with that
            // id is removed each time.
            itemIndex = blacklistList.FindIndex(d => d.idBlacklist == item.idBlacklist);
            blacklistList.RemoveAt(itemIndex);
            DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Blacklist, (int)Transaction.Delete, item));
          }
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        Log.Error("DeleteBlacklist: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
    }

    /// <summary>
    /// Removes at most one image, the first with this id, from the cache and queues its database
    /// delete.
    /// </summary>
    public static void DeleteImage(long pImageId)
    {
      int itemIndex = -1;
      image item = null;
      Log.Debug("DeleteImage: start pImageId", pImageId);
      try
      {
        item = imageList.Find(delegate(image d)
        {
          return (d.idImage == pImageId);
        });
        // When Find matches nothing, item is null here; the removal and queued delete happen only
        // for an item still in the list.
        if (imageList.Contains(item))
        {
          itemIndex = imageList.FindIndex(d => d.idImage == item.idImage);
          imageList.RemoveAt(itemIndex);
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Image, (int)Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        Log.Error("DeleteImage: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
    }

    /// <summary>
    /// Only the first image whose filename matches, ignoring case, is removed, even when several
    /// rows share that filename.
    /// </summary>
    public static void DeleteImage(string pFilename)
    {
      int itemIndex = -1;
      image item = null;
      Log.Debug("DeleteImage: start pFilename", pFilename);
      try
      {
        item = imageList.Find(delegate(image d)
        {
          return (d.strFilename.ToUpper() == pFilename.ToUpper());
        });
        if (imageList.Contains(item))
        {
          // The index is looked up again by id rather than by filename, so the entry removed is
          // the first one carrying the found item's id.
          itemIndex = imageList.FindIndex(d => d.idImage == item.idImage);
          imageList.RemoveAt(itemIndex);
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Image, (int)Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        Log.Error("DeleteImage: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
    }

    /// <summary>
    /// Deletes the media row together with all its images: image deletes are removed and queued
    /// first, so the queue holds them ahead of the media row that owns them.
    /// </summary>
    public static void DeleteMedia(long pMediaId)
    {
      int itemIndex = -1;
      Log.Debug("DeleteMedia: start pMediaId: {0}", pMediaId);
      try
      {
        foreach (media item in mediaList.Where(p => p.idMedia == pMediaId).ToList())
        {
          // Each image list is a ToList snapshot, because the loop removes from imageList while it
          // runs.
          foreach (image imageitem in imageList.Where(p => p.idMedia == item.idMedia).ToList())
          {
            if (imageList.Contains(imageitem))
            {
              itemIndex = imageList.FindIndex(d => d.idImage == imageitem.idImage);
              imageList.RemoveAt(itemIndex);
              DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Image, (int)Transaction.Delete, imageitem));
            }
          }
          if (mediaList.Contains(item))
          {
            itemIndex = mediaList.FindIndex(d => d.idMedia == item.idMedia);
            mediaList.RemoveAt(itemIndex);
          }
          // The media delete is queued even if the row was already gone from mediaList, because
          // this call sits outside the Contains check.
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Media, (int)Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        Log.Error("DeleteMedia: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
    }

    /// <summary>
    /// Deletes every media row whose category name contains pCategory (a case-sensitive substring)
    /// and whose timestamp is on or before pDate, along with all of their images.
    /// </summary>
    public static void DeleteMedia(string pCategory, string pDate)
    {
      int itemIndex = -1;
      Log.Debug("DeleteMedia: start pCategory: {0} - pDate: {1}", pCategory, pDate);
      try
      {
        foreach (media item in (from p in mediaList
                                join s in categoryList on p.idCategory equals s.idCategory
                                select new { p, s })
                                .Where(a => a.s.strCategory.Contains(pCategory) &&
                                           Convert.ToDateTime(a.p.strTimestamp) <= Convert.ToDateTime(pDate))
                                .Select(a => a.p).ToList())
        {
          // Same cascade as DeleteMedia(long): images are removed from the cache and queued first,
          // then the media row.
          foreach (image imageitem in imageList.Where(p => p.idMedia == item.idMedia).ToList())
          {
            if (imageList.Contains(imageitem))
            {
              itemIndex = imageList.FindIndex(d => d.idImage == imageitem.idImage);
              imageList.RemoveAt(itemIndex);
              DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Image, (int)Transaction.Delete, imageitem));
            }
          }
          if (mediaList.Contains(item))
          {
            itemIndex = mediaList.FindIndex(d => d.idMedia == item.idMedia);
            mediaList.RemoveAt(itemIndex);
          }
          // Queued whether or not the row was still in mediaList, matching the single-id overload.
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Media, (int)Transaction.Delete, item));
        }
      }
      catch (System.Threading.ThreadAbortException)
      {
      }
      catch (Exception exc)
      {
        Log.Error("DeleteMedia: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
    }

    #endregion
  }
}
