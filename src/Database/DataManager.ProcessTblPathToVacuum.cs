/*
 * Applies one queued add, update or delete to a single table of the folder, music, picture or
 * video database, or compacts a whole database with VACUUM. Each table handler casts the queue
 * item's Data to its entity type and does nothing when IsDbLocked reports the database locked.
 * Otherwise it opens a context through the matching Connect method into a shared static field and
 * looks the row up by its natural key. It then removes, edits or inserts that row and calls
 * SaveChanges before the using block disposes the context. Link-table handlers first swap a name
 * carried in ForeignKeyName for the matching row's id. Failures are logged and returned as null or
 * false.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.Entity;

using MediaPortal.GUI.Library;
using MediaPortal.Configuration;

using System.Data.Common;
using System.Diagnostics;

namespace MediaPortal.Database
{
  using Folder = MediaPortal.Folder.Database;
  using Music = MediaPortal.Music.Database;
  using Picture = MediaPortal.Picture.Database;
  using Video = MediaPortal.Video.Database;
  using Fanart = MediaPortal.Fanart.Database;

  public partial class DataManager : IDisposable
  {
    #region transaction folder database

    /// <summary>
    /// Finds the path row whose strPath matches the queued path ignoring case. It then deletes that
    /// row, leaves it unchanged for an update, or inserts the queued item when no row matches and
    /// the transaction is Add. The result is the matched row (even after a delete) or the inserted
    /// item. It is null when nothing matched for a non-Add transaction, the database was locked, or
    /// saving threw. An Add for a path already stored inserts nothing and returns the stored row,
    /// so repeated adds never create a second row for the same path.
    /// </summary>
    public static Folder.tblPath ProcessTblPath(TypeQueue pQueueItem)
    {
      List<Folder.tblPath> lstPath = null;
      Folder.tblPath newPath = null;
      // Data must hold a Folder.tblPath. A wrong type makes this cast throw, and a null Data makes
      // the log line below throw; both happen outside the try block, so those exceptions reach the
      // caller instead of being logged.
      Folder.tblPath itemChange = (Folder.tblPath)pQueueItem.Data;

      Log.Debug("ProcessTblPath: start itemChange.idPath: {0}", itemChange.idPath);

      try
      {
        // When the database is locked nothing is read or written and newPath stays null, the same
        // result as a lookup that finds nothing.
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (folderDatabase = ConnectFolder())
          {
            //Verify entity exists in database
            lstPath = folderDatabase.tblPaths.Where(p => p.strPath.ToUpper() == itemChange.strPath.ToUpper()).ToList();
            //Entity already exists?
            if (lstPath.Count > 0)
            {
              // Upper-casing both sides makes the match case-insensitive, so a queued "c:\music"
              // finds a stored "C:\Music". If several rows match, only the first one returned is
              // used.
              newPath = lstPath.First();
              // Transaction is stored as an int, so it is compared against the enum value cast to
              // int. An Add for an existing row falls through every branch and simply returns that
              // row.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                folderDatabase.tblPaths.Remove(newPath);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newPath = itemChange;
              // The queued object itself is attached, so any store-generated key values are
              // written back onto this same instance, which is what the method returns.
              folderDatabase.tblPaths.Add(newPath);
            }
            // SaveChanges runs on every path through the block, including an Update with nothing
            // to change. The Remove and Add calls above only reach the database here.
            folderDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        // Clearing the result means a failed save returns null even though a row had already been
        // matched or attached before the exception.
        newPath = null;
        Log.Error("ProcessTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newPath;
    }

    /// <summary>
    /// Settings are identified by the pair of path id and tag name, with the tag name compared
    /// ignoring case. Update copies only tagValue onto the stored row, Delete removes the row, and
    /// Add inserts the queued setting only when no row has the same pair.
    /// </summary>
    public static Folder.tblSetting ProcessTblSetting(TypeQueue pQueueItem)
    {
      List<Folder.tblPath> lstPath;
      List<Folder.tblSetting> lstSetting;
      Folder.tblSetting newSetting = null;
      Folder.tblSetting itemChange = (Folder.tblSetting)pQueueItem.Data;

      Log.Debug("ProcessTblSetting: start itemChange.idSetting: {0} - itemChange.idPath: {1} - pQueueItem.ForeignKeyName: {2}",
                 itemChange.idSetting, itemChange.idPath, pQueueItem.ForeignKeyName);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (folderDatabase = ConnectFolder())
          {
            // The path name is resolved before the existence check because that check compares
            // idPath, which must already hold the resolved id.
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstPath = folderDatabase.tblPaths.Where(p => p.strPath.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              // For example, ForeignKeyName "C:\Music" matching a row with idPath 7 turns the
              // queued idPath into 7. When no path matches, the queued idPath is used unchanged.
              if (lstPath.Count > 0)
              {
                //Change key
                itemChange.idPath = lstPath[0].idPath;
              }
            }
            //Verify entity exists in database
            lstSetting = folderDatabase.tblSettings.Where(p => p.idPath == itemChange.idPath && p.tagName.ToUpper() == itemChange.tagName.ToUpper()).ToList();
            //Entity already exists?
            if (lstSetting.Count > 0)
            {
              newSetting = lstSetting.First();
              Log.Debug("ProcessTblSetting: exists");
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                folderDatabase.tblSettings.Remove(newSetting);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // Comparing first leaves the entity unmodified when the value is equal, so
                // SaveChanges has no update to send for it.
                if (newSetting.tagValue != itemChange.tagValue)
                  newSetting.tagValue = itemChange.tagValue;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newSetting = itemChange;
              folderDatabase.tblSettings.Add(newSetting);
            }
            folderDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newSetting = null;
        Log.Error("ProcessTblSetting: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newSetting;
    }

    #endregion

    #region transaction music database

    /// <summary>
    /// Same lookup-then-act flow as the path handler, keyed on strTone ignoring case. An Update
    /// changes nothing, so only Add and Delete have an effect on the tones table.
    /// </summary>
    public static Music.tone ProcessTone(TypeQueue pQueueItem)
    {
      List<Music.tone> lstTone = null;
      Music.tone newTone = null;
      Music.tone itemChange = (Music.tone)pQueueItem.Data;

      Log.Debug("ProcessTone: start itemChange.strTone: {0}", itemChange.strTone);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            //Verify entity exists in database
            lstTone = musicDatabase.tones.Where(p => p.strTone.ToUpper() == itemChange.strTone.ToUpper()).ToList();
            //Entity already exists?
            if (lstTone.Count > 0)
            {
              newTone = lstTone.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.tones.Remove(newTone);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newTone = itemChange;
              musicDatabase.tones.Add(newTone);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newTone = null;
        Log.Error("ProcessTone: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newTone;
    }

    /// <summary>
    /// Tracks are matched on strFilename ignoring case, and the filename itself is never changed by
    /// an update.
    /// </summary>
    public static Music.track ProcessTrack(TypeQueue pQueueItem)
    {
      List<Music.track> lstTrack = null;
      Music.track newTrack = null;
      // A null Data makes the log line below throw outside the try block, as in the other
      // handlers.
      Music.track itemChange = (Music.track)pQueueItem.Data;

      Log.Debug("ProcessTrack: start itemChange.strTitle: {0}", itemChange.strFilename);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            //Verify entity exists in database
            lstTrack = musicDatabase.tracks.Where(p => p.strFilename.ToUpper() == itemChange.strFilename.ToUpper()).ToList();
            //Entity already exists?
            if (lstTrack.Count > 0)
            {
              newTrack = lstTrack.First();
              // Update overwrites the ten fields assigned below unconditionally, even when the
              // queued value is null or zero. The queue item must therefore carry the complete
              // current values; columns not assigned keep what is stored.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.tracks.Remove(newTrack);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Update values
                newTrack.strTrack = itemChange.strTrack;
                newTrack.iTrack = itemChange.iTrack;
                newTrack.iDuration = itemChange.iDuration;
                newTrack.iTimesPlayed = itemChange.iTimesPlayed;
                newTrack.iRating = itemChange.iRating;
                newTrack.iFavorite = itemChange.iFavorite;
                newTrack.strLyrics = itemChange.strLyrics;
                newTrack.strComment = itemChange.strComment;
                newTrack.dateLastPlayed = itemChange.dateLastPlayed;
                // dateAdded is overwritten as well, so an update carrying a default date replaces
                // the stored date.
                newTrack.dateAdded = itemChange.dateAdded;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newTrack = itemChange;
              musicDatabase.tracks.Add(newTrack);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newTrack = null;
        Log.Error("ProcessTrack: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newTrack;
    }

    /// <summary>
    /// Link rows are identified by the pair idTrack and idArtistRole. A non-empty ForeignKeyName is
    /// taken as a track filename, and only idTrack is ever resolved from it; idArtistRole must
    /// already be correct in the queued item. Update has no effect, and Add inserts only when the
    /// pair is absent.
    /// </summary>
    public static Music.trackartistrole ProcessTrackArtistRole(TypeQueue pQueueItem)
    {
      List<Music.track> lstTrack;
      List<Music.trackartistrole> lstTrackArtistRole;
      Music.trackartistrole newTrackArtistRole = null;
      Music.trackartistrole itemChange = (Music.trackartistrole)pQueueItem.Data;

      Log.Debug("ProcessTrackArtistRole: start itemChange.idTrack: {0} - itemChange.idArtistRole: {1}", itemChange.idTrack, itemChange.idArtistRole);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            // The track is resolved before the existence check because that check compares
            // idTrack. For example, ForeignKeyName "song.mp3" matching a track with idTrack 12
            // makes the lookup below search for idTrack 12 together with the queued idArtistRole.
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstTrack = musicDatabase.tracks.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              // With no matching track the queued idTrack is kept and used for both the lookup and
              // any insert.
              if (lstTrack.Count > 0)
              {
                //Change key
                itemChange.idTrack = lstTrack[0].idTrack;
              }
            }
            //Verify entity exists in database
            lstTrackArtistRole = musicDatabase.trackartistroles.Where(p => p.idTrack == itemChange.idTrack && p.idArtistRole == itemChange.idArtistRole).ToList();
            //Entity already exists?
            if (lstTrackArtistRole.Count > 0)
            {
              newTrackArtistRole = lstTrackArtistRole.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.trackartistroles.Remove(newTrackArtistRole);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newTrackArtistRole = itemChange;
              musicDatabase.trackartistroles.Add(newTrackArtistRole);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newTrackArtistRole = null;
        Log.Error("ProcessTrackArtistRole: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newTrackArtistRole;
    }

    /// <summary>
    /// Same pattern for the pair idTrackArtistRole and idStyle. Here ForeignKeyName names a style,
    /// matched on strStyle ignoring case, whose id replaces idStyle; idTrackArtistRole is always
    /// taken as queued.
    /// </summary>
    public static Music.trackartistrolestyle ProcessTrackArtistRoleStyle(TypeQueue pQueueItem)
    {
      List<Music.style> lstStyle;
      List<Music.trackartistrolestyle> lstTrackArtistRoleStyle;
      Music.trackartistrolestyle newTrackArtistRoleStyle = null;
      Music.trackartistrolestyle itemChange = (Music.trackartistrolestyle)pQueueItem.Data;

      Log.Debug("ProcessTrackArtistRoleStyle: start itemChange.idStyle: {0} - itemChange.trackartistrolestyle: {1}", itemChange.idStyle, itemChange.idTrackArtistRole);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstStyle = musicDatabase.styles.Where(p => p.strStyle.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              // An unmatched style name leaves the queued idStyle in place rather than failing the
              // transaction.
              if (lstStyle.Count > 0)
              {
                //Change key
                itemChange.idStyle = lstStyle[0].idStyle;
              }
            }
            //Verify entity exists in database
            lstTrackArtistRoleStyle = musicDatabase.trackartistrolestyles.Where(p => p.idTrackArtistRole == itemChange.idTrackArtistRole && p.idStyle == itemChange.idStyle).ToList();
            //Entity already exists?
            if (lstTrackArtistRoleStyle.Count > 0)
            {
              newTrackArtistRoleStyle = lstTrackArtistRoleStyle.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.trackartistrolestyles.Remove(newTrackArtistRoleStyle);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newTrackArtistRoleStyle = itemChange;
              musicDatabase.trackartistrolestyles.Add(newTrackArtistRoleStyle);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newTrackArtistRoleStyle = null;
        Log.Error("ProcessTrackArtistRoleStyle: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newTrackArtistRoleStyle;
    }

    /// <summary>
    /// Same pattern for the pair idTrackArtistRole and idTone, with ForeignKeyName naming a tone
    /// matched on strTone ignoring case. Only idTone is resolved; idTrackArtistRole is used as
    /// queued.
    /// </summary>
    public static Music.trackartistroletone ProcessTrackArtistRoleTone(TypeQueue pQueueItem)
    {
      List<Music.tone> lstTone;
      List<Music.trackartistroletone> lstMusicTrackArtistRoleTone;
      Music.trackartistroletone newMusicTrackArtistRoleTone = null;
      Music.trackartistroletone itemChange = (Music.trackartistroletone)pQueueItem.Data;

      Log.Debug("ProcessTrackArtistRoleTone: start itemChange.idTone: {0} - itemChange.trackartistrolestyle: {1}", itemChange.idTone, itemChange.idTrackArtistRole);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstTone = musicDatabase.tones.Where(p => p.strTone.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
              if (lstTone.Count > 0)
              {
                //Change key
                itemChange.idTone = lstTone[0].idTone;
              }
            }
            //Verify entity exists in database
            lstMusicTrackArtistRoleTone = musicDatabase.trackartistroletones.Where(p => p.idTrackArtistRole == itemChange.idTrackArtistRole && p.idTone == itemChange.idTone).ToList();
            //Entity already exists?
            if (lstMusicTrackArtistRoleTone.Count > 0)
            {
              newMusicTrackArtistRoleTone = lstMusicTrackArtistRoleTone.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.trackartistroletones.Remove(newMusicTrackArtistRoleTone);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newMusicTrackArtistRoleTone = itemChange;
              // The inserted row carries the resolved idTone and the queued idTrackArtistRole.
              musicDatabase.trackartistroletones.Add(newMusicTrackArtistRoleTone);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newMusicTrackArtistRoleTone = null;
        Log.Error("ProcessTrackArtistRoleTone: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newMusicTrackArtistRoleTone;
    }

    /// <summary>
    /// Unlike the other link handlers, this one can resolve both sides of the pair. ForeignKeyName
    /// holds a track filename, optionally followed by "|" and a composer name. Each non-empty name
    /// is looked up ignoring case, and a match replaces idTrack or idComposer respectively. A
    /// missing or unmatched name leaves the queued id. The resolved pair then drives the usual
    /// delete, no-op update or add.
    /// </summary>
    public static Music.trackcomposer ProcessTrackComposer(TypeQueue pQueueItem)
    {
      string trackForeignKeyName = null;
      string composerForeignKeyName = null;
      List<Music.composer> lstComposer;
      List<Music.track> lstTrack;
      List<Music.trackcomposer> lstTrackComposer;
      Music.trackcomposer newTrackComposer = null;
      Music.trackcomposer itemChange = (Music.trackcomposer)pQueueItem.Data;

      Log.Debug("ProcessTrackComposer: start itemChange.idTrack: {0} - itemChange.idComposer: {1}",
                itemChange.idTrack, itemChange.idComposer);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The name is split before the database is opened, so parsing needs no connection and is
          // skipped entirely when the database is locked.
          if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName))
          {
            // Examples: "a.mp3|Bach" gives track "a.mp3" and composer "Bach"; "|Bach" resolves
            // only the composer; "a.mp3|" resolves only the track. Anything after a second "|" is
            // ignored.
            if (pQueueItem.ForeignKeyName.Contains('|'))
            {
              string[] words = pQueueItem.ForeignKeyName.Split('|');
              // Split always returns at least one element, so only the emptiness test matters
              // here.
              if (words.Length > 0 && !String.IsNullOrEmpty(words[0]))
              {
                trackForeignKeyName = words[0];
              }
              // Because the string contains "|", Split yields at least two parts, so this test
              // also reduces to the emptiness check.
              if (words.Length > 1 && !String.IsNullOrEmpty(words[1]))
              {
                composerForeignKeyName = words[1];
              }
            }
            else
            {
              // Without a separator the whole value is taken as the track filename, and the
              // composer id is used as queued.
              trackForeignKeyName = pQueueItem.ForeignKeyName;
            }
          }
          //Connect database
          using (musicDatabase = ConnectMusic())
          {
            if (!string.IsNullOrEmpty(trackForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstTrack = musicDatabase.tracks.Where(p => p.strFilename.ToUpper() == trackForeignKeyName.ToUpper()).ToList();
              if (lstTrack.Count > 0)
              {
                //Change key
                itemChange.idTrack = lstTrack[0].idTrack;
              }
            }
            // The composer is resolved independently of the track, so either id can be replaced
            // without the other.
            if (!string.IsNullOrEmpty(composerForeignKeyName))
            {
              //Verify foreign entity exists in database
              lstComposer = musicDatabase.composers.Where(p => p.strComposer.ToUpper() == composerForeignKeyName.ToUpper()).ToList();
              if (lstComposer.Count > 0)
              {
                //Change key
                itemChange.idComposer = lstComposer[0].idComposer;
              }
            }
            //Verify entity exists in database
            lstTrackComposer = musicDatabase.trackcomposers.Where(p => p.idTrack == itemChange.idTrack && p.idComposer == itemChange.idComposer).ToList();
            //Entity already exists?
            if (lstTrackComposer.Count > 0)
            {
              newTrackComposer = lstTrackComposer.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                musicDatabase.trackcomposers.Remove(newTrackComposer);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newTrackComposer = itemChange;
              musicDatabase.trackcomposers.Add(newTrackComposer);
            }
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newTrackComposer = null;
        Log.Error("ProcessTrackComposer: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newTrackComposer;
    }
    #endregion

    #region transaction picture database

    /// <summary>
    /// Same flow on the picture database, keyed on strUserComment ignoring case. An Update has no
    /// effect on a stored comment.
    /// </summary>
    public static Picture.usercomment ProcessUserComment(TypeQueue pQueueItem)
    {
      List<Picture.usercomment> lstUserComment = null;
      Picture.usercomment newUserComment = null;
      Picture.usercomment itemChange = (Picture.usercomment)pQueueItem.Data;

      Log.Debug("ProcessUserComment: start itemChange.strUserComment: {0}", itemChange.strUserComment);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstUserComment = pictureDatabase.usercomments.Where(p => p.strUserComment.ToUpper() == itemChange.strUserComment.ToUpper()).ToList();
            //Entity already exists?
            if (lstUserComment.Count > 0)
            {
              newUserComment = lstUserComment.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.usercomments.Remove(newUserComment);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newUserComment = itemChange;
              pictureDatabase.usercomments.Add(newUserComment);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newUserComment = null;
        Log.Error("ProcessUserComment: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newUserComment;
    }

    #endregion

    #region transaction video database

    /// <summary>
    /// Groups are matched by strUserGroup ignoring case, and the group name is never changed by an
    /// update.
    /// </summary>
    public static Video.usergroup ProcessUserGroup(TypeQueue pQueueItem)
    {
      List<Video.usergroup> lstUserGroup = null;
      Video.usergroup newUserGroup = null;
      Video.usergroup itemChange = (Video.usergroup)pQueueItem.Data;

      Log.Debug("ProcessGroup: start itemChange.idUserGroup: {0}", itemChange.idUserGroup);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (videoDatabase = ConnectVideo())
          {
            //Verify entity exists in database
            lstUserGroup = videoDatabase.usergroups.Where(p => p.strUserGroup.ToUpper() == itemChange.strUserGroup.ToUpper()).ToList();
            //Entity already exists?
            if (lstUserGroup.Count > 0)
            {
              newUserGroup = lstUserGroup.First();
              // Update copies strUserGroupDescription and strRule only when they differ from the
              // stored values, so a null in the queued item clears the stored field.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                videoDatabase.usergroups.Remove(newUserGroup);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Update entity
                if (newUserGroup.strUserGroupDescription != itemChange.strUserGroupDescription)
                {
                  newUserGroup.strUserGroupDescription = itemChange.strUserGroupDescription;
                }
                if (newUserGroup.strRule != itemChange.strRule)
                {
                  newUserGroup.strRule = itemChange.strRule;
                }
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newUserGroup = itemChange;
              videoDatabase.usergroups.Add(newUserGroup);
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newUserGroup = null;
        Log.Error("ProcessUserGroup: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newUserGroup;
    }

    #endregion

    #region transaction picture and video database

    /// <summary>
    /// The picture and video databases each have a country table with a different entity type, so
    /// the target is chosen from pQueueItem.Database. PictureDatabase goes to the picture handler,
    /// and every other value, not only VideoDatabase, goes to the video handler. There the cast of
    /// Data decides whether the item fits. The return type is object because the two results have
    /// different types.
    /// </summary>
    public static object ProcessCountry(TypeQueue pQueueItem)
    {
      //The country table is in the picture and in the video database
      if (pQueueItem.Database == (int)ClientDatabase.PictureDatabase)
      {
        return ProcessPictureCountry(pQueueItem);
      }
      return ProcessVideoCountry(pQueueItem);
    }

    /// <summary>
    /// Country rows are matched on strCountry ignoring case, and an Update has no effect.
    /// </summary>
    private static Picture.country ProcessPictureCountry(TypeQueue pQueueItem)
    {
      List<Picture.country> lstCountry = null;
      Picture.country newCountry = null;
      Picture.country itemChange = (Picture.country)pQueueItem.Data;

      // Both country variants log under the ProcessCountry tag; the logged database number tells
      // them apart.
      Log.Debug("ProcessCountry: start pQueueItem.Database: {0} - itemChange.strCountry: {1}", pQueueItem.Database, itemChange.strCountry);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (pictureDatabase = ConnectPicture())
          {
            //Verify entity exists in database
            lstCountry = pictureDatabase.countries.Where(p => p.strCountry.ToUpper() == itemChange.strCountry.ToUpper()).ToList();
            //Entity already exists?
            if (lstCountry.Count > 0)
            {
              newCountry = lstCountry.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                pictureDatabase.countries.Remove(newCountry);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCountry = itemChange;
              pictureDatabase.countries.Add(newCountry);
            }
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCountry = null;
        Log.Error("ProcessCountry: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCountry;
    }

    /// <summary>
    /// Mirrors the picture variant against the video context and its country table, with the same
    /// matching and result rules.
    /// </summary>
    private static Video.country ProcessVideoCountry(TypeQueue pQueueItem)
    {
      List<Video.country> lstCountry = null;
      Video.country newCountry = null;
      Video.country itemChange = (Video.country)pQueueItem.Data;

      Log.Debug("ProcessCountry: start pQueueItem.Database: {0} - itemChange.strCountry: {1}", pQueueItem.Database, itemChange.strCountry);

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          //Connect database
          using (videoDatabase = ConnectVideo())
          {
            //Verify entity exists in database
            lstCountry = videoDatabase.countries.Where(p => p.strCountry.ToUpper() == itemChange.strCountry.ToUpper()).ToList();
            //Entity already exists?
            if (lstCountry.Count > 0)
            {
              newCountry = lstCountry.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                //Remove entity
                videoDatabase.countries.Remove(newCountry);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                //Nothing to update
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              //Add entity
              newCountry = itemChange;
              videoDatabase.countries.Add(newCountry);
            }
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (Exception ex)
      {
        newCountry = null;
        Log.Error("ProcessCountry: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return newCountry;
    }

    #endregion

    #region transaction Vacuum

    /// <summary>
    /// Returns true when the vacuum ran. It returns false when the item is not a Vacuum
    /// transaction, the database is locked, or the command threw. A Database value matching none of
    /// the five cases runs nothing but still returns true, because result starts as true.
    /// </summary>
    public static bool ProcessVacuum(TypeQueue pQueueItem)
    {
      bool result = true;
      Log.Debug("ProcessVacuum: start pQueueItem.Database: {0}", pQueueItem.Database);

      //Check transaction type
      if (pQueueItem.Transaction != (int)Transaction.Vacuum)
      {
        // The type check comes before the lock check and before any connection, so a misrouted
        // item never opens a database.
        Log.Error("ProcessVacuum: invalid transaction type: {0}", pQueueItem.Transaction);
        return false;
      }

      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          switch (pQueueItem.Database)
          {
            // VACUUM cannot run inside a transaction, so DoNotEnsureTransaction stops Entity
            // Framework from wrapping the command in one. On a freshly opened context the
            // following SaveChanges has no tracked changes to write.
            case (int)ClientDatabase.FanartDatabase:
              //Connect database
              using (fanartDatabase = ConnectFanart())
              {
                //Execute vacuum command
                fanartDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
                //Save changes to disk
                fanartDatabase.SaveChanges();
              }
              break;
            // Each remaining case repeats the fanart steps with its own Connect method and its own
            // shared static context field.
            case (int)ClientDatabase.FolderDatabase:
              //Connect database
              using (folderDatabase = ConnectFolder())
              {
                //Execute vacuum command
                folderDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
                //Save changes to disk
                folderDatabase.SaveChanges();
              }
              break;
            case (int)ClientDatabase.MusicDatabase:
              //Connect database
              using (musicDatabase = ConnectMusic())
              {
                //Execute vacuum command
                musicDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
                //Save changes to disk
                musicDatabase.SaveChanges();
              }
              break;
            case (int)ClientDatabase.PictureDatabase:
              //Connect database
              using (pictureDatabase = ConnectPicture())
              {
                //Execute vacuum command
                pictureDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
                //Save changes to disk
                pictureDatabase.SaveChanges();
              }
              break;
            case (int)ClientDatabase.VideoDatabase:
              //Connect database
              using (videoDatabase = ConnectVideo())
              {
                //Execute vacuum command
                videoDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
                //Save changes to disk
                videoDatabase.SaveChanges();
              }
              break;
          }
        }
        else
          result = false;
      }
      catch (Exception ex)
      {
        // Any failure, including one from SaveChanges after a successful VACUUM, makes the result
        // false.
        result = false;
        Log.Error("ProcessVacuum: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return result;
    }

    #endregion

  }
}
