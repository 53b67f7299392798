/*
 * Applies queued add, delete and update requests to rows of the video and music databases, with
 * one static method per table. Each method casts the TypeQueue item's Data to that table's entity
 * and returns null at once if IsDbLocked reports the target database as locked. Some methods first
 * turn names in ForeignKeyName into ids, using case-insensitive lookups. Each then looks for an
 * existing row by ids or by name: Delete removes a match, Add with a match returns it unchanged,
 * and only the two info tables copy fields on Update. When no row matches, Add inserts the queued
 * entity. Changes are saved before the shared connection field is disposed, and any exception
 * yields null.
 */
#region Usings

using MediaPortal.Video.Database;
using System;
using System.Collections.Generic;
using System.Linq;
using MediaPortal.GUI.Library;
using MediaPortal.Music.Database;

#endregion

namespace MediaPortal.Database
{
  public partial class DataManager : IDisposable
  {
    #region Methods for item database changes

    /// <summary>
    /// Method for processing actorrole table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>actorrole item or null</returns>
    public static actorrole ProcessActorRole(TypeQueue pQueueItem)
    {
      // Names parsed from ForeignKeyName. The first resolves an actor id and the second a role id;
      // each stays null when its part is missing or empty.
      string tempStr1 = null;
      string tempStr2 = null;
      actorrole result = null;
      // The cast and the debug log sit outside the try block. Data of another type, or null Data,
      // therefore throws to the caller instead of returning null.
      actorrole itemChange = (actorrole)pQueueItem.Data;
      Log.Debug("ProcessActorRole: start itemChange.idActor: {0} - itemChange.idRole: {1}", itemChange.idActor, itemChange.idRole);
      try
      {
        // When IsDbLocked reports the video database as locked, null is returned before any
        // connection is opened, which is the same value a failure produces.
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
        {
          // A pipe separates two names. For example "Smith|Hero" gives tempStr1 "Smith" and
          // tempStr2 "Hero", "|Hero" leaves tempStr1 null, and anything after a second pipe, as in
          // "a|b|c", is ignored.
          if (pQueueItem.ForeignKeyName.Contains('|'))
          {
            string[] tempArr = pQueueItem.ForeignKeyName.Split('|');
            if (tempArr.Length != 0 && !string.IsNullOrEmpty(tempArr[0]))
            {
              tempStr1 = tempArr[0];
            }
            if (tempArr.Length > 1 && !string.IsNullOrEmpty(tempArr[1]))
            {
              tempStr2 = tempArr[1];
            }
          }
          else
          {
            // Without a pipe the whole value is taken as the actor name, and idRole from Data is
            // kept as it is.
            tempStr1 = pQueueItem.ForeignKeyName;
          }
        }
        // The context is stored in the class-level videoDatabase field and disposed when the using
        // block ends, so after this method returns the field holds a disposed context.
        using (videoDatabase = ConnectVideo())
        {
          if (!string.IsNullOrEmpty(tempStr1))
          {
            //Lookup required table entries
            List<actor> queryList1 = (from p in videoDatabase.actors
                                      where p.strActor.ToUpper() == tempStr1.ToUpper()
                                      select p).ToList();
            // Both sides are upper-cased, so the comparison ignores case. The first match wins,
            // and when none is found the idActor already in Data is left unchanged.
            if (queryList1.Count > 0)
            {
              itemChange.idActor = queryList1[0].idActor;
            }
          }
          // Same lookup for the role name. An unknown role leaves idRole from Data in place.
          if (!string.IsNullOrEmpty(tempStr2))
          {
            //Lookup required table entries
            List<role> queryList2 = (from p in videoDatabase.roles
                                     where p.strRole.ToUpper() == tempStr2.ToUpper()
                                     select p).ToList();
            if (queryList2.Count > 0)
            {
              itemChange.idRole = queryList2[0].idRole;
            }
          }
          // The link row is matched by the pair of ids after name resolution, so ids set from
          // names take part in the match.
          List<actorrole> queryList = (from p in videoDatabase.actorroles
                                       where p.idActor == itemChange.idActor
                                       && p.idRole == itemChange.idRole
                                       select p).ToList();
          if (queryList.Count > 0)
          {
            // On a match the stored row, not the queued entity, is returned. For Add this means a
            // duplicate pair is reported as the existing row and no second row is inserted.
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              videoDatabase.actorroles.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // Only Add inserts, and only when no row with the same ids exists. Delete or Update of
            // a missing row falls through with result still null.
            result = itemChange;
            videoDatabase.actorroles.Add(result);
          }
          // SaveChanges runs on every path that reaches here, including Update and no-op paths
          // where nothing was changed.
          videoDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        // Any failure in lookup, removal, insertion or saving clears result. The return value
        // alone therefore does not tell an error apart from a missing row or a locked database.
        result = null;
        Log.Error("ProcessActorRole: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing albumartistrole table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>albumartistrole item or null</returns>
    public static albumartistrole ProcessAlbumArtistRole(TypeQueue pQueueItem)
    {
      albumartistrole result = null;
      // Same flow as ProcessActorRole, except that ForeignKeyName holds a single album name with
      // no pipe parsing. Only idAlbum can be resolved; idArtistRole always comes from Data.
      albumartistrole itemChange = (albumartistrole)pQueueItem.Data;
      Log.Debug("ProcessAlbumArtistRole: start itemChange.idAlbum: {0} - itemChange.idArtistRole: {1}", itemChange.idAlbum, itemChange.idArtistRole);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // The name lookup sits inside the using block because it needs the music connection. A
          // null or empty ForeignKeyName skips it.
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            //Lookup required table entries
            List<album> queryList1 = (from p in musicDatabase.albums
                                      where p.strAlbum.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()
                                      select p).ToList();
            if (queryList1.Count > 0)
            {
              itemChange.idAlbum = queryList1[0].idAlbum;
            }
          }
          // Matched on the album id and artist-role id pair. If the album name is not found, the
          // idAlbum from Data is used instead.
          List<albumartistrole> queryList = (from p in musicDatabase.albumartistroles
                                             where p.idAlbum == itemChange.idAlbum
                                             && p.idArtistRole == itemChange.idArtistRole
                                             select p).ToList();
          if (queryList.Count > 0)
          {
            // Delete removes the row. Update leaves it untouched but still returns it, and Add of
            // an existing pair returns it without inserting.
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.albumartistroles.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            result = itemChange;
            musicDatabase.albumartistroles.Add(result);
          }
          // Saved even when only a lookup ran and nothing changed.
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessAlbumArtistRole: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing albumartistrolestyle table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>albumartistrolestyle item or null</returns>
    public static albumartistrolestyle ProcessAlbumArtistRoleStyle(TypeQueue pQueueItem)
    {
      albumartistrolestyle result = null;
      // When ForeignKeyName is set, it is a style name that replaces idStyle. idAlbumArtistRole
      // comes only from Data.
      albumartistrolestyle itemChange = (albumartistrolestyle)pQueueItem.Data;
      Log.Debug("ProcessAlbumArtistRoleStyle: start itemChange.idArtistRole: {0} - itemChange.idStyle: {1}", itemChange.idAlbumArtistRole, itemChange.idStyle);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            //Lookup required table entries
            List<style> queryList1 = (from p in musicDatabase.styles
                                      where p.strStyle.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()
                                      select p).ToList();
            if (queryList1.Count > 0)
            {
              itemChange.idStyle = queryList1[0].idStyle;
            }
          }
          // The pair idAlbumArtistRole and idStyle identifies the row, so a second Add of the same
          // pair returns the stored row instead of adding another.
          List<albumartistrolestyle> queryList = (from p in musicDatabase.albumartistrolestyles
                                                  where p.idAlbumArtistRole == itemChange.idAlbumArtistRole
                                                  && p.idStyle == itemChange.idStyle
                                                  select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.albumartistrolestyles.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // The queued entity itself is added, with idStyle possibly rewritten by the lookup
            // above.
            result = itemChange;
            musicDatabase.albumartistrolestyles.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessAlbumArtistRoleStyle: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing albumartistroletone table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>albumartistroletone item or null</returns>
    public static albumartistroletone ProcessAlbumArtistRoleTone(TypeQueue pQueueItem)
    {
      albumartistroletone result = null;
      // Mirrors ProcessAlbumArtistRoleStyle for tones. A non-empty ForeignKeyName is looked up in
      // tones ignoring case and, if found, sets idTone.
      albumartistroletone itemChange = (albumartistroletone)pQueueItem.Data;
      Log.Debug("ProcessAlbumArtistRoleTone: start itemChange.idArtistRole: {0} - itemChange.idTone: {1}", itemChange.idAlbumArtistRole, itemChange.idTone);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            //Lookup required table entries
            List<tone> queryList1 = (from p in musicDatabase.tones
                                     where p.strTone.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()
                                     select p).ToList();
            if (queryList1.Count > 0)
            {
              itemChange.idTone = queryList1[0].idTone;
            }
          }
          // With no tone name given, or an unknown one, the match uses idTone exactly as queued.
          List<albumartistroletone> queryList = (from p in musicDatabase.albumartistroletones
                                                 where p.idAlbumArtistRole == itemChange.idAlbumArtistRole
                                                 && p.idTone == itemChange.idTone
                                                 select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.albumartistroletones.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // Inserted only when no row has this idAlbumArtistRole and idTone pair.
            result = itemChange;
            musicDatabase.albumartistroletones.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessAlbumArtistRoleTone: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing albumgenre table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>albumgenre item or null</returns>
    public static albumgenre ProcessAlbumGenre(TypeQueue pQueueItem)
    {
      // Parsed like ProcessActorRole. The part before the pipe names an album and the part after
      // names a genre in genremusics. For example "AlbumX|Jazz" sets both ids when both names
      // exist, while "AlbumX" alone sets only idAlbum.
      string tempStr1 = null;
      string tempStr2 = null;
      albumgenre result = null;
      albumgenre itemChange = (albumgenre)pQueueItem.Data;
      Log.Debug("ProcessAlbumGenre: start itemChange.idAlbum: {0} - itemChange.idGenre: {1}", itemChange.idAlbum, itemChange.idGenre);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        // Parsing needs only the string, so it runs before the connection is opened.
        if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
        {
          if (pQueueItem.ForeignKeyName.Contains('|'))
          {
            string[] tempArr = pQueueItem.ForeignKeyName.Split('|');
            if (tempArr.Length != 0 && !string.IsNullOrEmpty(tempArr[0]))
            {
              tempStr1 = tempArr[0];
            }
            if (tempArr.Length > 1 && !string.IsNullOrEmpty(tempArr[1]))
            {
              tempStr2 = tempArr[1];
            }
          }
          else
          {
            tempStr1 = pQueueItem.ForeignKeyName;
          }
        }
        using (musicDatabase = ConnectMusic())
        {
          if (!string.IsNullOrEmpty(tempStr1))
          {
            //Lookup required table entries
            List<album> queryList1 = (from p in musicDatabase.albums
                                      where p.strAlbum.ToUpper() == tempStr1.ToUpper()
                                      select p).ToList();
            if (queryList1.Count > 0)
            {
              itemChange.idAlbum = queryList1[0].idAlbum;
            }
          }
          if (!string.IsNullOrEmpty(tempStr2))
          {
            //Lookup required table entries
            List<genremusic> queryList2 = (from p in musicDatabase.genremusics
                                           where p.strGenre.ToUpper() == tempStr2.ToUpper()
                                           select p).ToList();
            if (queryList2.Count > 0)
            {
              itemChange.idGenre = queryList2[0].idGenre;
            }
          }
          // The existing link is found by idAlbum and idGenre after any name resolution.
          List<albumgenre> queryList = (from p in musicDatabase.albumgenres
                                        where p.idAlbum == itemChange.idAlbum
                                        && p.idGenre == itemChange.idGenre
                                        select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.albumgenres.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // A new album-genre link is inserted only for Add.
            result = itemChange;
            musicDatabase.albumgenres.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessAlbumGenre: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing albummbinfo table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>albummbinfo item or null</returns>
    public static albummbinfo ProcessAlbumMBInfo(TypeQueue pQueueItem)
    {
      albummbinfo result = null;
      // The log text reads ProcessAlbumInfo here and in the catch block, so log entries from this
      // method carry that label.
      albummbinfo itemChange = (albummbinfo)pQueueItem.Data;
      Log.Debug("ProcessAlbumInfo: start itemChange.idAlbum: {0}", itemChange.idAlbum);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // Only idAlbum is matched and the first hit is used, so any further rows for the same
          // album are never touched here.
          List<albummbinfo> queryList = (from p in musicDatabase.albummbinfos
                                         where p.idAlbum == itemChange.idAlbum
                                         select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.albummbinfos.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              // Update copies these nine string fields from the queued entity onto the stored row.
              // idAlbum and any other columns keep their stored values.
              result.strMBArtistId = itemChange.strMBArtistId;
              result.strMBDiscId = itemChange.strMBDiscId;
              result.strMBReleaseArtistId = itemChange.strMBReleaseArtistId;
              result.strMBReleaseCountry = itemChange.strMBReleaseCountry;
              result.strMBReleaseGroupId = itemChange.strMBReleaseGroupId;
              result.strMBReleaseId = itemChange.strMBReleaseId;
              result.strMBReleaseStatus = itemChange.strMBReleaseStatus;
              result.strMBReleaseType = itemChange.strMBReleaseType;
              result.strMBTrackId = itemChange.strMBTrackId;
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // Add inserts only when the album has no info row yet. An Add for an album that
            // already has one returns the stored row with its old values.
            result = itemChange;
            musicDatabase.albummbinfos.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessAlbumInfo: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing artist table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>artist item or null</returns>
    public static artist ProcessArtist(TypeQueue pQueueItem)
    {
      artist result = null;
      // Artists are matched by name, not by id. A stored artist with the same name ignoring case
      // is returned or deleted, and Add inserts only a new name.
      artist itemChange = (artist)pQueueItem.Data;
      Log.Debug("ProcessArtist: start itemChange.strArtist: {0}", itemChange.strArtist);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // For example, an Add for "some artist" when "Some Artist" is stored returns the stored
          // row and inserts nothing.
          List<artist> queryList = (from p in musicDatabase.artists
                                    where p.strArtist.ToUpper() == itemChange.strArtist.ToUpper()
                                    select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.artists.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // The queued artist is inserted as given. No id lookup is done beforehand.
            result = itemChange;
            musicDatabase.artists.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessArtist: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing artistinfo table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>artistinfo item or null</returns>
    public static artistinfo ProcessArtistInfo(TypeQueue pQueueItem)
    {
      artistinfo result = null;
      // Info rows are keyed by idArtist from Data. There is no name lookup, so the id must already
      // be set.
      artistinfo itemChange = (artistinfo)pQueueItem.Data;
      Log.Debug("ProcessArtistInfo: start itemChange.idArtist: {0}", itemChange.idArtist);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          List<artistinfo> queryList = (from p in musicDatabase.artistinfos
                                        where p.idArtist == itemChange.idArtist
                                        select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.artistinfos.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              // Update overwrites these four text fields on the stored row. Other columns keep
              // their stored values.
              result.strBorn = itemChange.strBorn;
              result.strYearsActive = itemChange.strYearsActive;
              result.strImage = itemChange.strImage;
              result.strAMGBio = itemChange.strAMGBio;
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // Inserted only when the artist has no info row yet.
            result = itemChange;
            musicDatabase.artistinfos.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessArtistInfo: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing artistinstrument table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>artistinstrument item or null</returns>
    public static artistinstrument ProcessArtistInstrument(TypeQueue pQueueItem)
    {
      artistinstrument result = null;
      artistinstrument itemChange = (artistinstrument)pQueueItem.Data;
      Log.Debug("ProcessArtistInstrument: start itemChange.idArtist: {0} - itemChange.idInstrument: {1}", itemChange.idArtist, itemChange.idInstrument);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // Here ForeignKeyName names an artist, resolved ignoring case to idArtist. idInstrument
          // always comes from Data.
          if (!string.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            //Lookup required table entries
            List<artist> queryList1 = (from p in musicDatabase.artists
                                       where p.strArtist.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()
                                       select p).ToList();
            if (queryList1.Count > 0)
            {
              itemChange.idArtist = queryList1[0].idArtist;
            }
          }
          // Matched on the artist and instrument id pair, so the same pair is never added twice by
          // this method.
          List<artistinstrument> queryList = (from p in musicDatabase.artistinstruments
                                              where p.idArtist == itemChange.idArtist
                                              && p.idInstrument == itemChange.idInstrument
                                              select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.artistinstruments.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // The queued link is inserted with any idArtist found from the name.
            result = itemChange;
            musicDatabase.artistinstruments.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessArtistInstrument: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing artistrole table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>artistrole item or null</returns>
    public static artistrole ProcessArtistRole(TypeQueue pQueueItem)
    {
      artistrole result = null;
      artistrole itemChange = (artistrole)pQueueItem.Data;
      Log.Debug("ProcessArtistRole: start itemChange.idArtistRole: {0}", itemChange.idArtistRole);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // Matched by idArtistRole alone, with no name lookup. Data must carry the id for any
          // operation to find an existing row.
          List<artistrole> queryList = (from p in musicDatabase.artistroles
                                        where p.idArtistRole == itemChange.idArtistRole
                                        select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.artistroles.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // With no stored row for this id, Add inserts the queued entity.
            result = itemChange;
            musicDatabase.artistroles.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessArtistRole: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      return result;
    }

    /// <summary>
    /// Method for processing composer table item
    /// </summary>
    /// <param name="pQueueItem">TypeQueue item with data info</param>
    /// <returns>composer item or null</returns>
    public static composer ProcessComposer(TypeQueue pQueueItem)
    {
      composer result = null;
      composer itemChange = (composer)pQueueItem.Data;
      Log.Debug("ProcessComposer: start itemChange.strComposer: {0}", itemChange.strComposer);
      try
      {
        if (IsDbLocked(pQueueItem.Database)) return result; // break out
        using (musicDatabase = ConnectMusic())
        {
          // Composers, like artists, are matched by name ignoring case. The id in Data plays no
          // part in finding the row.
          List<composer> queryList = (from p in musicDatabase.composers
                                      where p.strComposer.ToUpper() == itemChange.strComposer.ToUpper()
                                      select p).ToList();
          if (queryList.Count > 0)
          {
            result = queryList.First();
            if (pQueueItem.Transaction == (int)Transaction.Delete)
            {
              musicDatabase.composers.Remove(result);
            }
            else if (pQueueItem.Transaction == (int)Transaction.Update)
            {
              //Update currently not allowed
            }
          }
          else if (pQueueItem.Transaction == (int)Transaction.Add)
          {
            // A composer name not yet stored is inserted on Add.
            result = itemChange;
            musicDatabase.composers.Add(result);
          }
          musicDatabase.SaveChanges();
        }
      }
      catch (Exception excp)
      {
        result = null;
        Log.Error("ProcessComposer: exception err:{0} inner exception: {1} stack: {2}", excp.Message, excp.InnerException, excp.StackTrace);
      }
      // Returns the stored row for a matched Delete, Update or repeated Add, or the queued entity
      // for a new Add. It returns null for a locked database, a Delete or Update with no match, or
      // an exception.
      return result;
    }

    #endregion
  }
}
