/*
 * Applies one queued change to the video database's movie tables (country, genre, history, info,
 * media info, language and studio) and returns the affected row. Each method takes a TypeQueue
 * item whose Data holds the new row, whose Transaction selects add, update or delete, and whose
 * optional ForeignKeyName carries a movie filename, sometimes followed by '|' and a lookup name,
 * to resolve ids. The flow in each method is the same: check IsDbLocked, open a fresh context into
 * the shared videoDatabase field, resolve ids, look for an existing row, stage the change and call
 * SaveChanges. A failure is logged and turned into a null result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using MediaPortal.GUI.Library;
using MediaPortal.Video.Database;
using MediaPortal.Database;
using System.Data;
using System.Collections.Concurrent;
using System.Data.Entity;


namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    #region ProcessMovieCountry

    /// <summary>
    /// Adds or removes one movie-to-country link. The link is identified by the idMovie and
    /// idCountry pair after they have been resolved from ForeignKeyName. Returns the existing link,
    /// the newly added one, or null when nothing matched, the database was locked, or an exception
    /// occurred.
    /// </summary>
    public static moviecountry ProcessMovieCountry(TypeQueue pQueueItem)
    {
      string sMovieFilename = null;
      string sCountry = null;
      moviecountry item = null;
      // The cast and the debug log run before the try block, so a Data value of another type, or a
      // null one, throws to the caller instead of being logged and turned into null.
      moviecountry itemChange = (moviecountry)pQueueItem.Data;
      Log.Debug("ProcessMovieCollection: start itemChange.idMovie: {0} - itemChange.idCountry: {1}", itemChange.idMovie, itemChange.idCountry);
      try
      {
        // When IsDbLocked reports the database as locked, no query or write happens and item stays
        // null.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Get the foreign keys Movie filename, Country

          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            // Example: "film.mkv|France" yields filename "film.mkv" and country "France";
            // "|France" leaves the filename null and only resolves the country.
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              // Anything after a second '|' is ignored, because only tokens[0] and tokens[1] are
              // read.
              string[] tokens = pQueueItem.ForeignKeyName.Split('|');
              if (tokens.Length > 0 && !String.IsNullOrEmpty(tokens[0]))
              {
                sMovieFilename = tokens[0];
              }
              if (tokens.Length > 1 && !String.IsNullOrEmpty(tokens[1]))
              {
                sCountry = tokens[1];
              }
            }
            else
            {
              // Without a '|', the whole key is taken as the movie filename and idCountry from
              // Data is used as given.
              sMovieFilename = pQueueItem.ForeignKeyName;
            }
          }

          // videoDatabase is a class-level field that is reassigned here on every call. It is
          // disposed when the using block ends, so the returned entity is no longer attached to a
          // live context.
          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(sMovieFilename))
            {
              // Both sides are upper-cased, so a filename that differs only in letter case still
              // matches. With several matches the first in the list wins, and with none the
              // idMovie already set on Data is kept.
              List<movie> m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == sMovieFilename.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            if (!String.IsNullOrEmpty(sCountry))
            {
              // Resolves the country by name the same case-insensitive way; with no match,
              // idCountry from Data is left unchanged.
              List<country> c = videoDatabase.countries.Where(p => p.strCountry.ToUpper() == sCountry.ToUpper()).ToList();
              if (c.Count > 0)
              {
                itemChange.idCountry = c[0].idCountry;
              }
            }

            // Looks for an existing link with exactly the resolved pair, which is what makes an
            // Add idempotent and lets Delete find its row.
            List<moviecountry> existList = videoDatabase.moviecountries.Where(p => p.idMovie == itemChange.idMovie && p.idCountry == itemChange.idCountry).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                // The removed entity is still returned to the caller, so a non-null result does
                // not mean the row remains.
                case (int)Transaction.Delete:
                  videoDatabase.moviecountries.Remove(item);
                  break;
                // For Update, nothing is copied onto the existing link; the row is returned as
                // found.
                case (int)Transaction.Update:
                  break;
              }
            }
            else
            {
              // Only Add inserts, and only when no link exists. An Add for an existing pair
              // returns the existing row without inserting, while a Delete or Update for a missing
              // pair leaves item null.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.moviecountries.Add(item);
              }
            }
            // SaveChanges is called on every path inside the using block, including the ones where
            // nothing was staged.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure in lookup or saving yields null. A change staged before the failure is
        // dropped with the disposed context unless SaveChanges had already completed.
        item = null;
        Log.Error("ProcessMovieCountry: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieGenre

    /// <summary>
    /// Adds or removes one movie-to-genre link. It follows the same steps as ProcessMovieCountry,
    /// with ForeignKeyName read as "filename|genre"; for example, "film.mkv|Drama" resolves both
    /// idMovie and idGenre, while "film.mkv" resolves only idMovie.
    /// </summary>
    public static moviegenre ProcessMovieGenre(TypeQueue pQueueItem)
    {
      string sMovieFilename = null;
      string sGenre = null;
      moviegenre item = null;
      moviegenre itemChange = (moviegenre)pQueueItem.Data;
      Log.Debug("ProcessMovieGenre: start itemChange.idMovie: {0} - itemChange.idGenre: {1}", itemChange.idMovie, itemChange.idGenre);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Get the foreign keys Movie filename, Genre

          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            // A key without '|' is treated entirely as the filename, so idGenre then comes only
            // from Data.
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] tokens = pQueueItem.ForeignKeyName.Split('|');
              if (tokens.Length > 0 && !String.IsNullOrEmpty(tokens[0]))
              {
                sMovieFilename = tokens[0];
              }
              if (tokens.Length > 1 && !String.IsNullOrEmpty(tokens[1]))
              {
                sGenre = tokens[1];
              }
            }
            else
            {
              sMovieFilename = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(sMovieFilename))
            {
              // Case-insensitive filename match; the first hit supplies idMovie, and with no hit
              // the id from Data stays.
              List<movie> m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == sMovieFilename.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            if (!String.IsNullOrEmpty(sGenre))
            {
              // Genre names are matched after upper-casing both sides; with no match, idGenre from
              // Data is used unchanged.
              List<genre> g = videoDatabase.genres.Where(p => p.strGenre.ToUpper() == sGenre.ToUpper()).ToList();
              if (g.Count > 0)
              {
                itemChange.idGenre = g[0].idGenre;
              }
            }

            // The existing link is found by the exact idMovie and idGenre pair.
            List<moviegenre> existList = videoDatabase.moviegenres.Where(p => p.idMovie == itemChange.idMovie && p.idGenre == itemChange.idGenre).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  videoDatabase.moviegenres.Remove(item);
                  break;
                // Update changes nothing on the existing link; it is only returned.
                case (int)Transaction.Update:
                  break;
              }
            }
            else
            {
              // Insertion happens only for Add on a missing pair; other transactions on a missing
              // pair return null.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.moviegenres.Add(item);
              }
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Exceptions are logged with the inner exception and stack trace, and the caller receives
        // null.
        item = null;
        Log.Error("ProcessMovieGenre: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieHistory

    /// <summary>
    /// Records, updates or removes a watched-history entry. It ignores ForeignKeyName and
    /// identifies the entry by the title, IMDBId and TMDBNumber carried in Data.
    /// </summary>
    public static moviehistory ProcessMovieHistory(TypeQueue pQueueItem)
    {
      moviehistory item = null;
      moviehistory itemChange = (moviehistory)pQueueItem.Data;
      Log.Debug("ProcessMovieHistory: start itemChange.idMovieHistory: {0}", itemChange.idMovieHistory);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // The title is compared case-insensitively and both ids must be exactly equal. A null
            // strTitle on Data makes this query throw, which the catch turns into a null result.
            List<moviehistory> existList = videoDatabase.moviehistories.Where(p => p.strTitle.ToUpper() == itemChange.strTitle.ToUpper() && p.IMDBId == itemChange.IMDBId && p.TMDBNumber == itemChange.TMDBNumber).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  {
                    // The removed entry is returned even though it is deleted by the following
                    // SaveChanges.
                    videoDatabase.moviehistories.Remove(item);
                    break;
                  }
                case (int)Transaction.Update:
                  {
                    // Update copies only dateWatched; the other columns of the stored entry keep
                    // their values.
                    if (item.dateWatched != itemChange.dateWatched)
                    {
                      item.dateWatched = itemChange.dateWatched;
                    }
                    break;
                  }
              }
            }
            else
            {
              // A new entry is inserted only for Add when no entry with the same title and ids
              // exists; a repeated Add returns the stored entry unchanged.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.moviehistories.Add(item);
              }
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // On any exception, nothing is returned.
        item = null;
        Log.Error("ProcessMovieHistory: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieInfo

    /// <summary>
    /// Adds, updates or removes the single info row for a movie, matched by idMovie alone. Here
    /// ForeignKeyName is read as a whole filename, with no '|' splitting.
    /// </summary>
    public static movieinfo ProcessMovieInfo(TypeQueue pQueueItem)
    {
      List<movie> m;
      List<movieinfo> existList;
      movieinfo item = null;
      movieinfo itemChange = (movieinfo)pQueueItem.Data;
      Log.Debug("ProcessMovieInfo: start itemChange.idMovie: {0}", itemChange.idMovie);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            // When a filename is given, the matching movie's id replaces idMovie on Data before
            // the lookup; otherwise the id on Data is used as given.
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            // If more than one row has this idMovie, only the first is updated or deleted.
            existList = videoDatabase.movieinfos.Where(p => p.idMovie == itemChange.idMovie).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  {
                    videoDatabase.movieinfos.Remove(item);
                    break;
                  }
                case (int)Transaction.Update:
                  {
                    // Each listed field is assigned only when its value differs from the stored
                    // one. idMovie and any column not listed here are never copied from Data.
                    if (item.idDirector != itemChange.idDirector)
                    {
                      item.idDirector = itemChange.idDirector;
                    }
                    if (item.strPlotOutline != itemChange.strPlotOutline)
                    {
                      item.strPlotOutline = itemChange.strPlotOutline;
                    }
                    if (item.strPlot != itemChange.strPlot)
                    {
                      item.strPlot = itemChange.strPlot;
                    }
                    if (item.strTagLine != itemChange.strTagLine)
                    {
                      item.strTagLine = itemChange.strTagLine;
                    }
                    if (item.strVotes != itemChange.strVotes)
                    {
                      item.strVotes = itemChange.strVotes;
                    }
                    if (item.fRating != itemChange.fRating)
                    {
                      item.fRating = itemChange.fRating;
                    }
                    if (item.iYear != itemChange.iYear)
                    {
                      item.iYear = itemChange.iYear;
                    }
                    if (item.strPictureURL != itemChange.strPictureURL)
                    {
                      item.strPictureURL = itemChange.strPictureURL;
                    }
                    if (item.strTitle != itemChange.strTitle)
                    {
                      item.strTitle = itemChange.strTitle;
                    }
                    if (item.IMDBId != itemChange.IMDBId)
                    {
                      item.IMDBId = itemChange.IMDBId;
                    }
                    if (item.idMPAA != itemChange.idMPAA)
                    {
                      item.idMPAA = itemChange.idMPAA;
                    }
                    if (item.strUserReview != itemChange.strUserReview)
                    {
                      item.strUserReview = itemChange.strUserReview;
                    }
                    if (item.strFanartURL != itemChange.strFanartURL)
                    {
                      item.strFanartURL = itemChange.strFanartURL;
                    }
                    if (item.strSortTitle != itemChange.strSortTitle)
                    {
                      item.strSortTitle = itemChange.strSortTitle;
                    }
                    if (item.TMDBNumber != itemChange.TMDBNumber)
                    {
                      item.TMDBNumber = itemChange.TMDBNumber;
                    }
                    if (item.LocalDBNumber != itemChange.LocalDBNumber)
                    {
                      item.LocalDBNumber = itemChange.LocalDBNumber;
                    }
                    if (item.iUserRating != itemChange.iUserRating)
                    {
                      item.iUserRating = itemChange.iUserRating;
                    }
                    if (item.Awards != itemChange.Awards)
                    {
                      item.Awards = itemChange.Awards;
                    }

                    break;
                  }
              }
            }
            else
            {
              // A new info row is inserted only for Add when none exists for the movie; an Add for
              // a movie that already has info returns the stored row without updating it.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.movieinfos.Add(item);
              }
            }
            Log.Debug("ProcessMovieInfo: pQueueItem.Transaction: {0}", pQueueItem.Transaction);
            Log.Debug("ProcessMovieInfo: itemChange.idMovie: {0}", itemChange.idMovie);
            // Saves whatever was staged: the removal, the changed fields, or the insert.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure, including one from SaveChanges, gives null to the caller.
        item = null;
        Log.Error("ProcessMovieInfo: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieMediaInfo

    /// <summary>
    /// Adds, updates or removes the media-info row for a movie. It resolves idMovie from a
    /// whole-filename ForeignKeyName and matches by idMovie only, exactly as ProcessMovieInfo does.
    /// </summary>
    public static moviemediainfo ProcessMovieMediaInfo(TypeQueue pQueueItem)
    {
      List<movie> m;
      List<moviemediainfo> existList;
      moviemediainfo item = null;
      moviemediainfo itemChange = (moviemediainfo)pQueueItem.Data;
      Log.Debug("ProcessMovieMediaInfo: start itemChange.idMovie: {0}", itemChange.idMovie);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              // Upper-casing both sides makes the filename match case-insensitive; with no match,
              // idMovie from Data is kept.
              m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            // Only the first row with this idMovie is acted on.
            existList = videoDatabase.moviemediainfos.Where(p => p.idMovie == itemChange.idMovie).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  {
                    videoDatabase.moviemediainfos.Remove(item);
                    break;
                  }
                case (int)Transaction.Update:
                  {
                    // Update copies the seven codec, resolution, aspect, channel, 3D and HDR
                    // fields, each only when it differs; idMovie is left as stored.
                    if (item.videoCodec != itemChange.videoCodec)
                    {
                      item.videoCodec = itemChange.videoCodec;
                    }
                    if (item.videoResolution != itemChange.videoResolution)
                    {
                      item.videoResolution = itemChange.videoResolution;
                    }
                    if (item.aspectRatio != itemChange.aspectRatio)
                    {
                      item.aspectRatio = itemChange.aspectRatio;
                    }
                    if (item.audioCodec != itemChange.audioCodec)
                    {
                      item.audioCodec = itemChange.audioCodec;
                    }
                    if (item.audioChannels != itemChange.audioChannels)
                    {
                      item.audioChannels = itemChange.audioChannels;
                    }
                    if (item.is3D != itemChange.is3D)
                    {
                      item.is3D = itemChange.is3D;
                    }
                    if (item.isHDR != itemChange.isHDR)
                    {
                      item.isHDR = itemChange.isHDR;
                    }

                    break;
                  }
              }
            }
            else
            {
              // Insertion happens only for Add when the movie has no media-info row yet.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.moviemediainfos.Add(item);
              }
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // A logged exception leaves the result null.
        item = null;
        Log.Error("ProcessMovieMediaInfo: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieLanguage

    /// <summary>
    /// Adds or removes one movie-to-language link. It parses ForeignKeyName as "filename|language",
    /// resolves both ids case-insensitively, and matches the link by the resulting pair, as
    /// ProcessMovieCountry does.
    /// </summary>
    public static movielanguage ProcessMovieLanguage(TypeQueue pQueueItem)
    {
      string sMovieFilename = null;
      string sLanguage = null;
      movielanguage item = null;
      movielanguage itemChange = (movielanguage)pQueueItem.Data;
      Log.Debug("ProcessMovieGenre: start itemChange.idMovie: {0} - itemChange.idLanguage: {1}", itemChange.idMovie, itemChange.idLanguage);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Get the foreign keys Movie filename, Language

          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            // Without a '|', only the filename is resolved and idLanguage comes from Data.
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] tokens = pQueueItem.ForeignKeyName.Split('|');
              if (tokens.Length > 0 && !String.IsNullOrEmpty(tokens[0]))
              {
                sMovieFilename = tokens[0];
              }
              if (tokens.Length > 1 && !String.IsNullOrEmpty(tokens[1]))
              {
                sLanguage = tokens[1];
              }
            }
            else
            {
              sMovieFilename = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(sMovieFilename))
            {
              List<movie> m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == sMovieFilename.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            if (!String.IsNullOrEmpty(sLanguage))
            {
              // Language names are matched after upper-casing; the first match supplies
              // idLanguage.
              List<language> lang = videoDatabase.languages.Where(p => p.strLanguage.ToUpper() == sLanguage.ToUpper()).ToList();
              if (lang.Count > 0)
              {
                itemChange.idLanguage = lang[0].idLanguage;
              }
            }

            // The link is found by exact idMovie and idLanguage.
            List<movielanguage> existList = videoDatabase.movielanguages.Where(p => p.idMovie == itemChange.idMovie && p.idLanguage == itemChange.idLanguage).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  videoDatabase.movielanguages.Remove(item);
                  break;
                // Update leaves the existing link untouched and returns it.
                case (int)Transaction.Update:
                  break;
              }
            }
            else
            {
              // Only an Add for a missing pair inserts; a duplicate Add returns the existing link.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.movielanguages.Add(item);
              }
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Failures are logged and produce null.
        item = null;
        Log.Error("ProcessMovieLanguage: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }

    #endregion

    #region ProcessMovieStudio

    /// <summary>
    /// Adds or removes one movie-to-studio link. ForeignKeyName is read as "filename|studio"; for
    /// example, "film.mkv|Pixar Studio" sets idMovie and idStudio from matching rows before the
    /// pair lookup.
    /// </summary>
    public static moviestudio ProcessMovieStudio(TypeQueue pQueueItem)
    {
      string sMovieFilename = null;
      string sStudio = null;
      moviestudio item = null;
      moviestudio itemChange = (moviestudio)pQueueItem.Data;
      Log.Debug("ProcessMovieStudio: start itemChange.idMovie: {0} - itemChange.idStudio: {1}", itemChange.idMovie, itemChange.idStudio);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Get the foreign keys Movie filename, Studio

          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            // A key with no '|' resolves only the movie, leaving idStudio as supplied in Data.
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] tokens = pQueueItem.ForeignKeyName.Split('|');
              if (tokens.Length > 0 && !String.IsNullOrEmpty(tokens[0]))
              {
                sMovieFilename = tokens[0];
              }
              if (tokens.Length > 1 && !String.IsNullOrEmpty(tokens[1]))
              {
                sStudio = tokens[1];
              }
            }
            else
            {
              sMovieFilename = pQueueItem.ForeignKeyName;
            }
          }

          using (videoDatabase = ConnectVideo())
          {
            if (!String.IsNullOrEmpty(sMovieFilename))
            {
              // With several movies matching case-insensitively, the first one's id is used.
              List<movie> m = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == sMovieFilename.ToUpper()).ToList();
              if (m.Count > 0)
              {
                itemChange.idMovie = m[0].idMovie;
              }
            }

            if (!String.IsNullOrEmpty(sStudio))
            {
              // Studio names are compared after upper-casing both sides; with no match, idStudio
              // from Data stays.
              List<studio> s = videoDatabase.studios.Where(p => p.strStudio.ToUpper() == sStudio.ToUpper()).ToList();
              if (s.Count > 0)
              {
                itemChange.idStudio = s[0].idStudio;
              }
            }

            // The existing link is located by the exact idMovie and idStudio pair.
            List<moviestudio> existList = videoDatabase.moviestudios.Where(p => p.idMovie == itemChange.idMovie && p.idStudio == itemChange.idStudio).ToList();
            if (existList.Count > 0)
            {
              item = existList.First();
              switch (pQueueItem.Transaction)
              {
                case (int)Transaction.Delete:
                  videoDatabase.moviestudios.Remove(item);
                  break;
                // Update stages no change; the found link is returned as it is.
                case (int)Transaction.Update:
                  break;
              }
            }
            else
            {
              // Insertion happens only for Add when no link with the pair exists.
              if (pQueueItem.Transaction == (int)Transaction.Add)
              {
                item = itemChange;
                videoDatabase.moviestudios.Add(item);
              }
            }
            // SaveChanges runs even when no change was staged, for example on an Update or on a
            // Delete of a missing link.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        item = null;
        // Exceptions are logged and the method returns null.
        Log.Error("ProcessMovieStudio: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return item;
    }
    #endregion
  }
}
