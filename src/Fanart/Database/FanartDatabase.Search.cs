/*
 * Read-only lookups over the in-memory fanart tables (media, image, provider, category, ratio,
 * dimension, collection, param, record label). The media queries join a media row to its images
 * and to its provider and category rows, then filter by key, category, provider or source path.
 * The single-row lookups use List.Find and return the first match or null. Every method logs its
 * arguments, catches failures itself and returns null or zero instead of throwing, so callers must
 * check the result.
 */
#region Usings

using System;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using MediaPortal.Database;
using MediaPortal.GUI.Library;
using System.Data.Entity.Core.EntityClient;
using System.Data.SQLite;

#endregion

namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext
  {

    #region Search functions ...

    /// <summary>
    /// Returns every enabled image for one key and source path whose provider and category names
    /// appear in the comma-separated filters. A null filter string throws at Contains, and the
    /// catch then returns null instead of a list.
    /// </summary>
    public static List<TypeMediaImage> GetMediaSourceImage(string pProviders, string pCategories, long? pKey, string pSourcePath)
    {
      List<TypeMediaImage> ImageList = new List<TypeMediaImage>();
      TypeMediaImage TypeImage = null;
      List<string> CategoryList = new List<string>();
      List<string> ProviderList = new List<string>();

      Log.Debug("GetMedia: start pProviders: {0} - pCategories: {1} - pKey: {2} - pSourcePath: {3}", pProviders, pCategories, pKey, pSourcePath);

      try
      {
        #region Fill Lists
        // Splitting drops empty entries, so "Fanart,,Thumb" yields two providers. An empty string
        // adds nothing, which leaves the list empty and makes the query return no rows.
        if (pProviders.Contains(","))
        {
          foreach (string iPro in pProviders.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
          {
            ProviderList.Add(iPro);
          }
        }
        else
        {
          if (!string.IsNullOrEmpty(pProviders))
            ProviderList.Add(pProviders);
        }
        if (pCategories.Contains(","))
        {
          foreach (string iCat in pCategories.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
          {
            CategoryList.Add(iCat);
          }
        }
        else
        {
          if (!string.IsNullOrEmpty(pCategories))
            CategoryList.Add(pCategories);
        }
        #endregion

        // The ratio join is unused in the select, but it still drops images whose idRatio matches
        // no ratio row. The key test is nullable equality, so a null pKey matches only media with
        // a null idKey.
        foreach (var iQuery in (from p in mediaList
                                join s in imageList on p.idMedia equals s.idMedia
                                join r in ratioList on s.idRatio equals r.idRatio
                                join t in providerList on p.idProvider equals t.idProvider
                                join u in categoryList on p.idCategory equals u.idCategory
                                where
                                  p.idKey == pKey
                                  && s.strSourcePath.Equals(pSourcePath)
                                  && p.isEnabled
                                  && ProviderList.Contains(t.strProvider)
                                  && CategoryList.Contains(u.strCategory)
                                select new { p, s, t, u }).ToList())
        {
          TypeImage = new TypeMediaImage(iQuery.p.idMedia, iQuery.s.idImage, iQuery.p.idKey, iQuery.t.strProvider, iQuery.u.strCategory, iQuery.p.strKey, iQuery.s.strFilename, iQuery.s.strSourcePath);
          ImageList.Add(TypeImage);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        // A failed query yields null, not an empty list. An empty list only means that nothing
        // matched.
        ImageList = null;
        Log.Error("GetMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return ImageList;
    }

    public static int GetMediaCount(string pCategory, string pKey)
    {
      int Count = 0;

      Log.Debug("GetMediaCount: start pCategory: {0} - pKey: {1}", pCategory, pKey);

      try
      {
        // Counts joined rows, so a media row with three images counts three times. The category is
        // compared after ToUpper, so "movie" matches "MOVIE". The key is compared as text, so
        // idKey 42 matches "42" but not "042".
        Count = (from p in mediaList
                 join s in imageList on p.idMedia equals s.idMedia
                 join t in providerList on p.idProvider equals t.idProvider
                 join r in ratioList on s.idRatio equals r.idRatio
                 join u in categoryList on p.idCategory equals u.idCategory
                 where u.strCategory.ToUpper().Equals(pCategory.ToUpper()) && p.idKey.ToString().Equals(pKey) && p.isEnabled
                 select p).ToList().Count();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Count = 0;
        Log.Error("GetMediaCount: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return Count;
    }

    public static int GetMediaCount(string pCategory, string pKey, bool UseAspectRatio, int MinHResolution, int MinWResolution)
    {
      int Count = 0;

      Log.Debug("GetMediaCount: start pCategory: {0} - pKey: {1} - UseAspectRatio: {2} - MinHResolution: {3} - MinWResolution: {4}", pCategory, pKey, UseAspectRatio, MinHResolution, MinWResolution);

      try
      {
        // Because && binds tighter than ||, the filter reads (ratio test && dimension test) || no
        // dimension id. Example: with UseAspectRatio, MinH 720 and MinW 1280, an image at ratio
        // 1.78 and 1920x1080 counts, and one at ratio 1.25 does not. An image with no idDimension
        // counts whatever its ratio, as long as the ratio join still finds its ratio row.
        Count = (from p in mediaList
                 join s in imageList on p.idMedia equals s.idMedia
                 join t in providerList on p.idProvider equals t.idProvider
                 join r in ratioList on s.idRatio equals r.idRatio
                 join u in categoryList on p.idCategory equals u.idCategory
                 where u.strCategory.ToUpper().Equals(pCategory.ToUpper()) && p.idKey.ToString().Equals(pKey) && p.isEnabled
                        && ((!UseAspectRatio || (UseAspectRatio && r.iRatio > 1.30))
                            && dimensionList.Exists(d => d.idDimension == s.idDimension && d.iHeight >= MinHResolution && d.iWidth >= MinWResolution)
                            || !s.idDimension.HasValue)
                 select p).ToList().Count();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Count = 0;
        Log.Error("GetMediaCount: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return Count;
    }

    public static int GetMediaCountNoImage()
    {
      int Count = 0;

      Log.Debug("GetMediaCount: start");

      try
      {
        // Counts media rows that carry a text key but no numeric key and no category. No image
        // table is consulted here.
        Count = (from p in mediaList
                 where p.strKey != null && p.idKey == null && p.idCategory == null
                 select p).ToList().Count();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Count = 0;
        Log.Error("GetMediaCount: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return Count;
    }

    /// <summary>
    /// Unlike the counts, this lookup ignores isEnabled and has no ratio join. Several matching
    /// images give duplicate rows for one media, and only the first is returned.
    /// </summary>
    public static media GetMediaCategoryKey(string pCategory, string pKey)
    {
      List<media> mediaSearchList = new List<media>();
      media Media = null;

      Log.Debug("GetMediaCategoryKey: start pCategory: {0} - pKey: {1}", pCategory, pKey);

      try
      {
        mediaSearchList = (from p in mediaList
                           join s in imageList on p.idMedia equals s.idMedia
                           join t in providerList on p.idProvider equals t.idProvider
                           join u in categoryList on p.idCategory equals u.idCategory
                           where u.strCategory.ToUpper().Equals(pCategory.ToUpper()) && p.idKey.ToString() == pKey
                           select p).ToList();

        if (mediaSearchList.Count > 0)
        {
          Media = mediaSearchList.First();
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Media = null;
        Log.Error("GetMediaCategoryKey: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return Media;
    }

    public static List<TypeMediaImage> GetMediaNoAttributes()
    {
      List<TypeMediaImage> MediaImageList = new List<TypeMediaImage>();
      TypeMediaImage TypeImage = null;

      Log.Debug("GetMediaNoAttributes: start");

      try
      {
        // Finds images still lacking a ratio or a dimension id, whether or not the media is
        // enabled. No ratio join is used, so images with a null idRatio stay in the result.
        foreach (var iQuery in (from p in mediaList
                                join s in imageList on p.idMedia equals s.idMedia
                                join t in providerList on p.idProvider equals t.idProvider
                                join u in categoryList on p.idCategory equals u.idCategory
                                where (
                                  !s.idRatio.HasValue
                                  || !s.idDimension.HasValue
                                )
                                select new { p, s, t, u }).ToList())
        {
          TypeImage = new TypeMediaImage(iQuery.p.idMedia, iQuery.s.idImage, iQuery.p.idKey, iQuery.t.strProvider, iQuery.u.strCategory, iQuery.p.strKey, iQuery.s.strFilename, iQuery.s.strSourcePath);
          MediaImageList.Add(TypeImage);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        MediaImageList = null;
        Log.Error("GetMediaNoAttributes: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return MediaImageList;
    }

    /// <summary>
    /// Matches the image filename case-insensitively and builds a result from the first match only.
    /// The join on idParentCategory excludes media whose category has no parent row. The result
    /// still carries the child category name u, not the parent's.
    /// </summary>
    public static TypeMediaImage GetMediaType(string pFilename)
    {
      TypeMediaImage result = null;

      Log.Debug("GetMedia: start pFilename: {0}", pFilename);

      try
      {
        var query = (from a in mediaList
                     join s in imageList on a.idMedia equals s.idMedia
                     join aa in providerList on a.idProvider equals aa.idProvider
                     join u in categoryList on a.idCategory equals u.idCategory
                     join v in categoryList on u.idParentCategory equals v.idCategory
                     where s.strFilename.ToUpper() == pFilename.ToUpper()
                     select new { a, s, aa, u, v });

        foreach (var iQuery in query.ToList())
        {
          result = new TypeMediaImage(iQuery.a.idMedia, iQuery.s.idImage, iQuery.a.idKey, iQuery.aa.strProvider, iQuery.u.strCategory, iQuery.a.strKey, iQuery.s.strFilename, iQuery.s.strSourcePath);
          // Go direct to return
          break;
        };
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        result = null;
        Log.Error("GetMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return result;
    }

    public static moviecollectionfanart GetMovieCollection(string pName)
    {
      moviecollectionfanart Result = null;

      Log.Debug("GetMovieCollection: start pName: {0}", pName);

      try
      {
        // The name is matched case-insensitively, returning the first match or null. If pName is
        // null and the list is non-empty, ToUpper throws inside the predicate and the catch
        // returns null.
        Result = movieCollectionFanartList.Find(delegate(moviecollectionfanart d) { return d.strName.ToUpper() == pName.ToUpper(); });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetMovieCollections: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    public static param GetParam(string pParam)
    {
      param Result = null;

      Log.Debug("GetParam: start pParam: {0} - pValue: {1}", pParam);

      try
      {
        // Uses substring matching, so any param whose name contains pParam can match. The first
        // one in list order is returned.
        Result = paramList.Find(delegate(param d) { return d.strParam.Contains(pParam); });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetParam: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    public static provider GetProvider(string pProvider)
    {
      provider Result = null;

      Log.Debug("GetProvider: start pProvider: {0}", pProvider);

      try
      {
        // Finds the provider by name, ignoring case. Returns null if none matches.
        Result = providerList.Find(delegate(provider d) { return d.strProvider.ToUpper() == pProvider.ToUpper(); });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetProvider: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    public static ratio GetRatio(long pRatioId)
    {
      ratio Result = null;

      Log.Debug("GetRatio: start pRatioId: {0}", pRatioId);

      try
      {
        // Looks up the ratio row by its id, returning null when absent.
        Result = ratioList.Find(delegate (ratio d) { return d.idRatio == pRatioId; });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetRatio: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    public static ratio GetRatio(double pRatio)
    {
      ratio Result = null;

      Log.Debug("GetRatio: start pRatio: {0}", pRatio);

      try
      {
        // Compares doubles exactly, so pRatio must equal the stored iRatio value; 1.777 will not
        // find a row holding 1.7778.
        Result = ratioList.Find(delegate(ratio d) { return d.iRatio == pRatio; });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetRatio: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    public static recordlabel GetRecordLabel(string pMBId)
    {
      recordlabel Result = null;

      Log.Debug("GetRecordLabel: start pMBId: {0}", pMBId);

      try
      {
        // Finds the record label by its MBId with an ordinal, case-sensitive comparison. Returns
        // null if no label matches.
        Result = recordLabelList.Find(delegate(recordlabel d) { return d.MBId == pMBId; });
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Result = null;
        Log.Error("GetRecordLabel: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return Result;
    }

    #endregion

  }
}
