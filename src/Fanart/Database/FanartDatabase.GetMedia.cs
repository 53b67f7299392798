/*
 * Answers media and image lookups from the shared static lists mediaList, imageList, providerList,
 * categoryList, ratioList and dimensionList, using LINQ joins on their id fields. Inner joins drop
 * any media row that lacks a matching image, provider or category. A media row with several images
 * yields one result per image. Most overloads differ only in filters and paging, and map each
 * joined row into TypeMediaImage, TypeConfigTable or a bare media entity. Every overload logs on
 * entry, has an empty handler for ThreadAbortException, and on any other exception logs it and
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using System.Data.Entity;

using Microsoft.Win32;

using System.Data;
using System.Data.SQLite;

using System.Data.SQLite.EF6;

using MediaPortal.GUI.Library;
using MediaPortal.Database;

using System.ComponentModel.DataAnnotations.Schema;




namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext
  {

    #region GetMedia

    /// <summary>
    /// Matches category names case-insensitively and idKey exactly; a null pKey matches only media
    /// whose idKey is also null. A null pstrKey disables the strKey filter. Otherwise strKey must
    /// be non-null and equal ignoring case. The result is one TypeMediaImage per joined image row.
    /// </summary>
    public static List<TypeMediaImage> GetMedia(string pCategory, long? pKey, string pstrKey)
    {
      List<TypeMediaImage> medias = new List<TypeMediaImage>();
      TypeMediaImage item = null;

      Log.Debug("GetMedia: start pCategory: {0} - pKey: {1} - pstrKey: {2} - mediaList.Count: {3}", pCategory, pKey, pstrKey, mediaList.Count);

      try
      {
        // pCategory is upper-cased inside the filter, so a null category throws once any joined
        // row is tested, and that throw ends in the general handler.
        var list = (from p in mediaList
                    join s in imageList on p.idMedia equals s.idMedia
                    join t in providerList on p.idProvider equals t.idProvider
                    join u in categoryList on p.idCategory equals u.idCategory
                    where u.strCategory.ToUpper() == pCategory.ToUpper()
                    && p.idKey == pKey
                    && ( pstrKey == null || ( pstrKey != null && p.strKey != null && p.strKey.ToUpper() == pstrKey.ToUpper() ) )
                    select new { p, s, t, u }
                   ).ToList();

        Log.Debug("GetMedia: list.Count: {0}", list.Count);

        foreach (var row in list)
        {
          item = new TypeMediaImage(row.p.idMedia, row.s.idImage, row.p.idKey, row.t.strProvider, row.u.strCategory, row.p.strKey, row.s.strFilename, row.s.strSourcePath);
          medias.Add(item);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        // Null tells callers the query failed, while an empty list means nothing matched.
        medias = null;
        Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return medias;
    }

    /// <summary>
    /// Uses the same filters as the list overload and also requires a case-insensitive provider
    /// match. It returns only the first matching media in list order, or null when nothing matches
    /// or the query throws.
    /// </summary>
    public static media GetMedia(string pProvider, string pCategory, long? pKey, string pstrKey)
    {
      List<media> medias = null;

      MediaPortal.GUI.Library.Log.Debug("GetMedia: start pProvider: {0} - pCategory: {1} - pKey: {2} - pstrKey: {3}", pProvider, pCategory, pKey, pstrKey);

      media media = null;

      try
      {
        medias = (from p in mediaList
                      join s in imageList on p.idMedia equals s.idMedia
                      join t in providerList on p.idProvider equals t.idProvider
                      join u in categoryList on p.idCategory equals u.idCategory
                      where t.strProvider.ToUpper() == pProvider.ToUpper()
                      && u.strCategory.ToUpper() == pCategory.ToUpper()
                      && p.idKey == pKey
                      && ( pstrKey == null || ( pstrKey != null && p.strKey != null && p.strKey.ToUpper() == pstrKey.ToUpper() ) )
                      select p
                ).ToList();

        // Without this check, First() would throw on an empty result and turn "not found" into a
        // logged error.
        if ( medias.Count > 0 )
        {
          media = medias.First();
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        media = null;
        MediaPortal.GUI.Library.Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return media;
    }

    /// <summary>
    /// Unlike the lookups above, this overload compares the category case-sensitively. Its inner
    /// join on ratioList also excludes images without a known ratio.
    /// </summary>
    public static List<TypeConfigTable> GetMedia(string pCategory, int pStart)
    {
      List<TypeConfigTable> table = new List<TypeConfigTable>();
      TypeConfigTable item = null;

      Log.Debug("GetMedia: start pCategory: {0} - pStart: {1}", pCategory, pStart);

      try
      {
        var list = (from p in mediaList
                    join s in imageList on p.idMedia equals s.idMedia
                    join t in providerList on p.idProvider equals t.idProvider
                    join r in ratioList on s.idRatio equals r.idRatio
                    join u in categoryList on p.idCategory equals u.idCategory
                    where u.strCategory == pCategory
                    select new { p, s, t, r, u }
                   ).ToList();

        // pStart is 1-based and pages are 500 rows. For example, pStart 1 skips 0 and returns rows
        // 1-500, and pStart 501 skips 500 and returns rows 501-1000. A pStart of 0 or below
        // returns every row.
        foreach (var row in (pStart >= 1 ? list.Skip(pStart - 1).Take(500) : list))
        {
          item = new TypeConfigTable(row.p.idKey.ToString(), row.p.isEnabled, row.p.isAvailableRandom, row.p.isProtected, row.s.strFilename, row.p.idMedia);
          table.Add(item);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        table = null;
        MediaPortal.GUI.Library.Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return table;
    }

    /// <summary>
    /// Accepts one category or a comma-separated list and pages results the same way as the
    /// single-category overload.
    /// </summary>
    public static List<TypeConfigTable> GetMedia(string pCategories, bool pShowDummyItems, int pStart)
    {
      List<TypeConfigTable> table = new List<TypeConfigTable>();
      TypeConfigTable item = null;

      List<string> categorylist = new List<string>();

      Log.Debug("GetMedia: start pCategories: {0}", pCategories);

      try
      {

        if (pCategories.Contains(","))
        {
          // Empty pieces such as those in "a,,b" are dropped, but pieces are not trimmed, so "a,
          // b" looks for " b" and never matches "b".
          string[] categorys = pCategories.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

          foreach (string cat in categorys)
          {
              categorylist.Add(cat);
          }
        }
        else
        {
          // An empty string leaves categorylist empty, so the query returns no rows. A null string
          // throws at the Contains call above and ends in the general handler.
          if (!string.IsNullOrEmpty(pCategories))
          {
              categorylist.Add(pCategories);
          }
        }

        // The query is deferred and only runs in the ToList call of whichever branch below is
        // taken.
        var query = (from p in mediaList
                     join s in imageList on p.idMedia equals s.idMedia
                     join t in providerList on p.idProvider equals t.idProvider
                     join r in ratioList on s.idRatio equals r.idRatio
                     join u in categoryList on p.idCategory equals u.idCategory
                     where categorylist.Contains(u.strCategory)
                     select new { p, s, t, r, u });

        if (pStart >= 1)
        {
          foreach (var row in query.Skip(pStart - 1).Take(500).ToList())
          {
            item = new TypeConfigTable(row.p.idKey.ToString(), row.p.isEnabled, row.p.isAvailableRandom, row.p.isProtected, row.s.strFilename, row.p.idMedia);
            table.Add(item);
          }
        }
        else
        {
          foreach (var row in query.ToList())
          {
            item = new TypeConfigTable(row.p.idKey.ToString(), row.p.isEnabled, row.p.isAvailableRandom, row.p.isProtected, row.s.strFilename, row.p.idMedia);
            table.Add(item);
          }
        }
      }
      catch (ThreadAbortException) { }

      catch (Exception ex)
      {
        table = null;
        MediaPortal.GUI.Library.Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }
      return table;
    }

    /// <summary>
    /// pOffset is a 0-based row offset, unlike the 1-based pStart of the config overloads. A pLimit
    /// of 0 or below means 999 rows. For example, pLimit 0 and pOffset 10 skip 10 rows and take
    /// 999.
    /// </summary>
    public static List<TypeMediaImage> GetMedia(string pCategory, Boolean UseAspectRatio, int MinHResolution, int MinWResolution, int pLimit, int pOffset)
    {
      List<TypeMediaImage> medias = new List<TypeMediaImage>();
      TypeMediaImage item = null;
      int offset = 0;
      int limit = 0;

      Log.Debug("GetMedia: start pCategory: {0} - MinHResolution: {1} - MinWResolution: {2}", pCategory, MinHResolution, MinWResolution);

      try
      {
        if (pLimit > 0)
        {
          limit = pLimit;
        }
        else
        {
          limit = 999;
        }

        if (pOffset > 0)
        {
          offset = pOffset;
        }
        else
        {
          offset = 0;
        }

        // Because && binds tighter than ||, an image with no idDimension passes regardless of
        // ratio or resolution. An image with a dimension must have a dimensionList entry meeting
        // both minimums. When UseAspectRatio is set, it must also have a ratio above 1.30. Sorting
        // by strKey and then idKey, both descending, happens before paging, so offsets stay stable
        // across calls.
        var list = (from p in mediaList
                    join s in imageList on p.idMedia equals s.idMedia
                    join t in ratioList on s.idRatio equals t.idRatio
                    join u in providerList on p.idProvider equals u.idProvider
                    join v in categoryList on p.idCategory equals v.idCategory
                    where v.strCategory == pCategory
                    && ((!UseAspectRatio || t.iRatio > 1.30)
                        && dimensionList.Exists(d => d.idDimension == s.idDimension && d.iHeight >= MinHResolution && d.iWidth >= MinWResolution)
                        || !s.idDimension.HasValue)
                    select new { p, s, u, v }
                   ).OrderByDescending(x => x.p.strKey).ThenByDescending(x => x.p.idKey).Skip(offset).Take(limit).ToList();

        foreach (var row in list)
        {
            item = new TypeMediaImage(row.p.idMedia, row.s.idImage, row.p.idKey, row.u.strProvider, row.v.strCategory, row.p.strKey, row.s.strFilename, row.s.strSourcePath);
            medias.Add(item);
        }

      }
      catch (ThreadAbortException) { }

      catch (Exception ex)
      {
        medias = null;
        // Unlike the other overloads, this log also records the inner exception, which can carry
        // the underlying cause.
        MediaPortal.GUI.Library.Log.Error("GetMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return medias;
    }

    /// <summary>
    /// Compares the string form of idKey with pKey, so pKey must use the same formatting as
    /// long.ToString. Only media with a non-null strKey qualify. It returns the first match, or
    /// null when none matches or the lookup throws.
    /// </summary>
    public static media GetMediaMBId(string pKey)
    {
      media item = null;

      Log.Debug("GetMediaMBId: start pKey: {0}", pKey);

      try
      {
        item = mediaList.Where(p => p.idKey.ToString() == pKey && p.strKey != null).FirstOrDefault();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        item = null;
        Log.Error("GetMediaMBId: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return item;
    }

    #endregion

  }
}
