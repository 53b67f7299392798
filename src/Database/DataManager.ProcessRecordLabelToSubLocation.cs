/*
 * Applies queued add, update and delete requests to single lookup and link tables in the fanart,
 * video, music and picture databases. Each method casts the TypeQueue item's Data to its row type
 * and acts only when IsDbLocked returns false for the item's Database. It then opens a context
 * through the matching Connect method into a shared class field, loads rows whose key equals the
 * queued key, and applies the item's Transaction code. SaveChanges runs before the using block
 * disposes that context. Most methods match a text key ignoring case and return the matched or
 * inserted row, or null when nothing applied or an exception was logged. ProcessResume instead
 * matches by movie id, which it may first resolve from a file name, and starts from the queued
 * item as its result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data.SQLite;
using MediaPortal.GUI.Library;
using MediaPortal.Util;

using MediaPortal.Configuration;

namespace MediaPortal.Database
{
    public partial class DataManager : IDisposable
    {
        #region "Process table crud functions"

        /// <summary>
        /// Applies one queued record label change to the fanart database and returns the affected
        /// row. The key is strName compared ignoring case, so "Jazz" and "JAZZ" name the same row.
        /// Update copies MBId and strTimestamp, Delete removes the row, and Add inserts the queued
        /// object only when no row matched. Returns null when no row matched and the request was
        /// not Add, when the database is locked, or after a logged exception.
        /// </summary>
        public static MediaPortal.Fanart.Database.recordlabel ProcessRecordLabel(TypeQueue pQueueItem)
        {
            List<MediaPortal.Fanart.Database.recordlabel> oSQLResult = null;
            MediaPortal.Fanart.Database.recordlabel oResult = null;

            // The cast and the log call below run before the try block. A Data object of another
            // type throws InvalidCastException, and a null Data throws at the log line; both reach
            // the caller instead of being caught below.
            MediaPortal.Fanart.Database.recordlabel itemChange = (MediaPortal.Fanart.Database.recordlabel)pQueueItem.Data;

            Log.Debug("ProcessRecordLabel: start itemChange.strName: {0}", itemChange.strName);

            try
            {
                // While the queue item's database is reported locked, nothing is read or written,
                // and oResult is returned as null.
                if (!IsDbLocked(pQueueItem.Database))
                {
                    // The context is stored in the shared fanartDatabase field and disposed when
                    // the using block ends, so every change must be saved inside the block.
                    using (fanartDatabase = ConnectFanart())
                    {
                        // ToUpper on both sides makes the match ignore case. ToList runs the query
                        // at once, so Count and First work on rows already loaded.
                        oSQLResult = fanartDatabase.recordlabels.Where(p => p.strName.ToUpper() == itemChange.strName.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            // If several rows share the key in different casing, only the first
                            // loaded one is changed or removed.
                            oResult = oSQLResult.First();
                            // Transaction holds an int, so each enum member is cast for
                            // comparison. An Add that finds a match falls through the switch,
                            // leaving the stored row untouched and returning it, so a duplicate
                            // Add does not create a second row.
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    // Remove only marks the row; the delete reaches the database
                                    // at SaveChanges, and the removed row is still returned to the
                                    // caller.
                                    fanartDatabase.recordlabels.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    // Only these two columns are copied. strName is the lookup key
                                    // and keeps its stored spelling, so a change in casing alone
                                    // is never written.
                                    oResult.MBId = itemChange.MBId;
                                    oResult.strTimestamp = itemChange.strTimestamp;
                                    break;
                            }
                        }
                        else
                        {
                            // With no matching row, Update and Delete do nothing and oResult stays
                            // null.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                // The queued object itself is added and returned, so the caller
                                // gets back the same instance it queued.
                                oResult = itemChange;
                                fanartDatabase.recordlabels.Add(oResult);
                            }
                        }

                        // This runs on every path inside the using block, including when no branch
                        // changed anything.
                        fanartDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                // Any failure in connecting, querying or saving is reported only through the log
                // and a null result; the exception does not reach the caller.
                oResult = null;
                Log.Error("ProcessRecordLabel: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }


        /// <summary>
        /// Same flow as ProcessRecordLabel, for the album-to-label link table in the fanart
        /// database, keyed by albumMBId ignoring case. Update reassigns idRecordLabel, so an album
        /// found by its id can be moved to another record label. Delete removes the link, and Add
        /// inserts it only when the album id is not stored yet. Returns null when nothing matched
        /// and the request was not Add, when the database is locked, or when an exception was
        /// logged.
        /// </summary>
        public static MediaPortal.Fanart.Database.recordlabelalbum ProcessRecordLabelAlbum(TypeQueue pQueueItem)
        {
            List<MediaPortal.Fanart.Database.recordlabelalbum> oSQLResult = null;
            MediaPortal.Fanart.Database.recordlabelalbum oResult = null;

            // As in the other methods, a wrong Data type or a null albumMBId throws here or at the
            // log line, outside the try block.
            MediaPortal.Fanart.Database.recordlabelalbum itemChange = (MediaPortal.Fanart.Database.recordlabelalbum)pQueueItem.Data;

            Log.Debug("ProcessRecordLabelAlbum: start itemChange.albumMBId: {0}", itemChange.albumMBId);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (fanartDatabase = ConnectFanart())
                    {
                        // A queued "abc" matches a stored "ABC", and the first such row loaded is
                        // the one changed.
                        oSQLResult = fanartDatabase.recordlabelalbums.Where(p => p.albumMBId.ToUpper() == itemChange.albumMBId.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    fanartDatabase.recordlabelalbums.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    // idRecordLabel is the only column copied; albumMBId is the
                                    // key and keeps its stored casing.
                                    oResult.idRecordLabel = itemChange.idRecordLabel;
                                    break;
                            }
                        }
                        else
                        {
                            // A queued Update or Delete for an album id that is not stored leaves
                            // the table unchanged and returns null.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                fanartDatabase.recordlabelalbums.Add(oResult);
                            }
                        }

                        fanartDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                // Exceptions end here; callers see only null and the error log entry.
                oResult = null;
                Log.Error("ProcessRecordLabelAlbum: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }

        /// <summary>
        /// Writes a resume row for a movie to the video database. Unlike the other methods, oResult
        /// starts as the queued item, so a locked database, or a miss on an Update or Delete,
        /// returns that queued object instead of null. Rows are matched by idMovie, which may first
        /// be replaced by the id of the movie whose strFilename matches ForeignKeyName. Update
        /// copies six playback fields and Delete removes the row.
        /// </summary>
        public static MediaPortal.Video.Database.resume ProcessResume(TypeQueue pQueueItem)
        {
            // Holds the movies found by file name; it is used only to resolve idMovie before the
            // resume lookup.
            List<MediaPortal.Video.Database.movie> oSQLQuery = null;
            List<MediaPortal.Video.Database.resume> oSQLResult = null;
            // oResult and itemChange start as the same object, which is what gets returned when
            // the lookup below is skipped or finds nothing.
            MediaPortal.Video.Database.resume oResult = (MediaPortal.Video.Database.resume)pQueueItem.Data;

            MediaPortal.Video.Database.resume itemChange = (MediaPortal.Video.Database.resume)pQueueItem.Data;

            Log.Debug("ProcessResume: start itemChange.idMovie: {0}", itemChange.idMovie);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (videoDatabase = ConnectVideo())
                    {
                        // When ForeignKeyName is null or empty, the queued idMovie is used as
                        // given.
                        if (!String.IsNullOrEmpty(pQueueItem.ForeignKeyName)) // A alternate key is required to search for resume rows after a potential rename
                        {
                            // File names are compared ignoring case: a ForeignKeyName of
                            // "movie.MKV" finds a stored "movie.mkv", say with idMovie 42.
                            oSQLQuery = videoDatabase.movies.Where(p => p.strFilename.ToUpper() == pQueueItem.ForeignKeyName.ToUpper()).ToList();
                            if (oSQLQuery.Count > 0) // scan for movies before cascading to resume
                            {
                                // This writes into the queued Data object itself, so the caller's
                                // item carries the resolved id afterwards. With several matches
                                // the first movie wins, and with none the queued idMovie is kept.
                                itemChange.idMovie = oSQLQuery[0].idMovie;
                            }
                        }

                        // This lookup must follow the id resolution because it filters on
                        // itemChange.idMovie. With 42 from the example, only resume rows for movie
                        // 42 are loaded.
                        oSQLResult = videoDatabase.resumes.Where(p => p.idMovie == itemChange.idMovie).ToList();

                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    videoDatabase.resumes.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    // Each field is copied only when it differs from the stored
                                    // value. A queued item that left a field at its default still
                                    // overwrites a stored value that differs.
                                    if (oResult.stoptime != itemChange.stoptime) { oResult.stoptime = itemChange.stoptime; }
                                    if (oResult.iwatchedPercent != itemChange.iwatchedPercent) { oResult.iwatchedPercent = itemChange.iwatchedPercent; }
                                    if (oResult.timeswatched != itemChange.timeswatched) { oResult.timeswatched = itemChange.timeswatched; }
                                    if (oResult.dateWatched != itemChange.dateWatched) { oResult.dateWatched = itemChange.dateWatched; }
                                    if (oResult.resumeData != itemChange.resumeData) { oResult.resumeData = itemChange.resumeData; }
                                    if (oResult.bdtitle != itemChange.bdtitle) { oResult.bdtitle = itemChange.bdtitle; }
                                    break;
                            }
                        }
                        else
                        {
                            // When no row exists for this movie, an Add inserts the queued item.
                            // Update and Delete return the queued item untouched because oResult
                            // was preset to it.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                // The inserted row carries the idMovie resolved from
                                // ForeignKeyName when that lookup found a movie.
                                oResult = itemChange;
                                videoDatabase.resumes.Add(oResult);
                            }
                        }

                        videoDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                // On failure the preset queued item is discarded and null is returned. A locked
                // database instead returns the queued item, so null here means an error.
                oResult = null;
                Log.Error("ProcessResume: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }

        /// <summary>
        /// Applies a queued video role change, matched by strRole ignoring case. Only Delete and
        /// Add change the table. Update returns the matched row unchanged, so a role whose name
        /// differs only in casing keeps its stored spelling. Returns null when no row matched and
        /// the request was not Add, when locked, or after a logged exception.
        /// </summary>
        public static MediaPortal.Video.Database.role ProcessRole(TypeQueue pQueueItem)
        {
            List<MediaPortal.Video.Database.role> oSQLResult = null;
            MediaPortal.Video.Database.role oResult = null;

            MediaPortal.Video.Database.role itemChange = (MediaPortal.Video.Database.role)pQueueItem.Data;

            Log.Debug("ProcessRole: start itemChange.strRole: {0}", itemChange.strRole);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (videoDatabase = ConnectVideo())
                    {
                        // For a queued "Director", rows stored as "director" or "DIRECTOR" all
                        // match, and the first loaded is used.
                        oSQLResult = videoDatabase.roles.Where(p => p.strRole.ToUpper() == itemChange.strRole.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    videoDatabase.roles.Remove(oResult);
                                    break;
                                // The Update case assigns nothing, so this branch only returns the
                                // matched row.
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            // A role name is inserted only when no match exists, so roles added
                            // through this method keep one row per name, ignoring case.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                videoDatabase.roles.Add(oResult);
                            }
                        }

                        videoDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                // Any exception from the context or the query ends here with a logged error and a
                // null result.
                oResult = null;
                Log.Error("ProcessRole: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Same flow as ProcessRole, for the role table in the music database, reached through
        /// ConnectMusic and the shared musicDatabase field. The match uses strRole ignoring case.
        /// Delete removes the row, Add inserts only when the role is absent, and Update returns the
        /// matched row as stored.
        /// </summary>
        public static MediaPortal.Music.Database.rolemusic ProcessRoleMusic(TypeQueue pQueueItem)
        {
            List<MediaPortal.Music.Database.rolemusic> oSQLResult = null;
            MediaPortal.Music.Database.rolemusic oResult = null;

            MediaPortal.Music.Database.rolemusic itemChange = (MediaPortal.Music.Database.rolemusic)pQueueItem.Data;

            Log.Debug("ProcessRoleMusic: start itemChange.strRole: {0}", itemChange.strRole);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (musicDatabase = ConnectMusic())
                    {
                        // With a role queued as "vocals" and stored as "Vocals", the stored row is
                        // what gets returned.
                        oSQLResult = musicDatabase.rolemusics.Where(p => p.strRole.ToUpper() == itemChange.strRole.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    musicDatabase.rolemusics.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            // No stored role matched: only an Add writes, and any other request
                            // returns null.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                musicDatabase.rolemusics.Add(oResult);
                            }
                        }

                        musicDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessRoleMusic: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Maintains the picture database's scene capture type lookup table, keyed by
        /// strSceneCaptureType ignoring case. An Add inserts a value not yet present and otherwise
        /// returns the existing row, so repeated Adds of the same text yield one row. Delete
        /// removes the row, and Update changes nothing.
        /// </summary>
        public static MediaPortal.Picture.Database.scenecapturetype ProcessSceneCaptureType(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.scenecapturetype> oSQLResult = null;
            MediaPortal.Picture.Database.scenecapturetype oResult = null;

            MediaPortal.Picture.Database.scenecapturetype itemChange = (MediaPortal.Picture.Database.scenecapturetype)pQueueItem.Data;

            Log.Debug("ProcessSceneCaptureType: start itemChange.strSceneCaptureType: {0}", itemChange.strSceneCaptureType);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    // Each call opens its own picture context into the shared pictureDatabase
                    // field; the picture methods below reuse that field in the same way.
                    using (pictureDatabase = ConnectPicture())
                    {
                        oSQLResult = pictureDatabase.scenecapturetypes.Where(p => p.strSceneCaptureType.ToUpper() == itemChange.strSceneCaptureType.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.scenecapturetypes.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            // Only an Add reaches this insert; a missing value with any other
                            // request returns null.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.scenecapturetypes.Add(oResult);
                            }
                        }

                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessSceneCaptureType: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Same add and delete flow for scene types in the picture database, keyed by strSceneType
        /// ignoring case. The returned row is the stored one on a match, the queued one on an
        /// insert, and null otherwise.
        /// </summary>
        public static MediaPortal.Picture.Database.scenetype ProcessSceneType(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.scenetype> oSQLResult = null;
            MediaPortal.Picture.Database.scenetype oResult = null;

            MediaPortal.Picture.Database.scenetype itemChange = (MediaPortal.Picture.Database.scenetype)pQueueItem.Data;

            Log.Debug("ProcessSceneType: start itemChange.strSceneType: {0}", itemChange.strSceneType);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // A queued value that differs from a stored one only by letter case
                        // matches it, so the stored spelling is kept.
                        oSQLResult = pictureDatabase.scenetypes.Where(p => p.strSceneType.ToUpper() == itemChange.strSceneType.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.scenetypes.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.scenetypes.Add(oResult);
                            }
                        }

                        // Saving runs even when the switch made no change, for example on an
                        // Update.
                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessSceneType: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Keeps the picture database's sensing method values unique ignoring case. Delete drops
        /// the matched row, Add inserts only an unseen value, and Update returns the match
        /// unchanged. Lock, miss and exception outcomes are the same as in the other lookup
        /// methods.
        /// </summary>
        public static MediaPortal.Picture.Database.sensingmethod ProcessSensingMethod(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.sensingmethod> oSQLResult = null;
            MediaPortal.Picture.Database.sensingmethod oResult = null;

            MediaPortal.Picture.Database.sensingmethod itemChange = (MediaPortal.Picture.Database.sensingmethod)pQueueItem.Data;

            Log.Debug("ProcessSensingMethod: start itemChange.strSensingMethod: {0}", itemChange.strSensingMethod);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // Both strings are upper-cased before comparing, so the first row equal in
                        // all but case is taken.
                        oSQLResult = pictureDatabase.sensingmethods.Where(p => p.strSensingMethod.ToUpper() == itemChange.strSensingMethod.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.sensingmethods.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            // The queued instance becomes the new row and the return value.
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.sensingmethods.Add(oResult);
                            }
                        }

                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessSensingMethod: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Maintains shutter speed values in the picture database. They are matched as text
        /// ignoring case, not as numbers, so two spellings of the same speed are separate rows.
        /// Add, Delete and Update behave as in the other picture lookup methods.
        /// </summary>
        public static MediaPortal.Picture.Database.shutterspeed ProcessShutterSpeed(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.shutterspeed> oSQLResult = null;
            MediaPortal.Picture.Database.shutterspeed oResult = null;

            MediaPortal.Picture.Database.shutterspeed itemChange = (MediaPortal.Picture.Database.shutterspeed)pQueueItem.Data;

            Log.Debug("ProcessShutterSpeed: start itemChange.strShutterSpeed: {0}", itemChange.strShutterSpeed);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // The comparison is purely on the stored string after upper-casing.
                        oSQLResult = pictureDatabase.shutterspeeds.Where(p => p.strShutterSpeed.ToUpper() == itemChange.strShutterSpeed.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.shutterspeeds.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.shutterspeeds.Add(oResult);
                            }
                        }

                        // Pending insert or delete is written here, before the context is
                        // disposed.
                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessShutterSpeed: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Keeps software names in the picture database, matched by strSoftware ignoring case. An
        /// Add of a name already stored returns the stored row instead of inserting. Delete removes
        /// the row, and Update leaves it as stored.
        /// </summary>
        public static MediaPortal.Picture.Database.software ProcessSoftware(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.software> oSQLResult = null;
            MediaPortal.Picture.Database.software oResult = null;

            MediaPortal.Picture.Database.software itemChange = (MediaPortal.Picture.Database.software)pQueueItem.Data;

            Log.Debug("ProcessSoftware: start itemChange.strSoftware: {0}", itemChange.strSoftware);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // A null strSoftware on the queued item throws here inside the try and is
                        // logged, giving a null result.
                        oSQLResult = pictureDatabase.softwares.Where(p => p.strSoftware.ToUpper() == itemChange.strSoftware.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.softwares.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.softwares.Add(oResult);
                            }
                        }

                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessSoftware: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Maintains state names in the picture database, matched by strState ignoring case. Add
        /// inserts only an unseen name, Delete removes the first match, and Update returns it
        /// unchanged. Returns null on a miss without Add, on a locked database or after an
        /// exception.
        /// </summary>
        public static MediaPortal.Picture.Database.state ProcessState(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.state> oSQLResult = null;
            MediaPortal.Picture.Database.state oResult = null;

            MediaPortal.Picture.Database.state itemChange = (MediaPortal.Picture.Database.state)pQueueItem.Data;

            Log.Debug("ProcessState: start itemChange.strState: {0}", itemChange.strState);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // The first loaded row equal to the queued name in all but case is the one
                        // acted on.
                        oSQLResult = pictureDatabase.states.Where(p => p.strState.ToUpper() == itemChange.strState.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.states.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.states.Add(oResult);
                            }
                        }

                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessState: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Applies a queued studio change to the video database, keyed by strStudio ignoring case.
        /// Add inserts a studio only when none matches, Delete removes the match, and Update
        /// returns the stored row unchanged. A locked database, a miss without Add, or a caught
        /// exception returns null.
        /// </summary>
        public static MediaPortal.Video.Database.studio ProcessStudio(TypeQueue pQueueItem)
        {
            List<MediaPortal.Video.Database.studio> oSQLResult = null;
            MediaPortal.Video.Database.studio oResult = null;

            MediaPortal.Video.Database.studio itemChange = (MediaPortal.Video.Database.studio)pQueueItem.Data;

            Log.Debug("ProcessCredit: start itemChange.strStudio: {0}", itemChange.strStudio);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (videoDatabase = ConnectVideo())
                    {
                        // Studio names differing only in case resolve to the same stored row.
                        oSQLResult = videoDatabase.studios.Where(p => p.strStudio.ToUpper() == itemChange.strStudio.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    videoDatabase.studios.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                videoDatabase.studios.Add(oResult);
                            }
                        }

                        videoDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessStudio: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Maintains the music database's style table, keyed by strStyle ignoring case. Duplicate
        /// Adds return the stored row instead of inserting, Delete removes the first match, and
        /// Update changes nothing. Failures are logged and return null.
        /// </summary>
        public static MediaPortal.Music.Database.style ProcessStyle(TypeQueue pQueueItem)
        {
            List<MediaPortal.Music.Database.style> oSQLResult = null;
            MediaPortal.Music.Database.style oResult = null;

            MediaPortal.Music.Database.style itemChange = (MediaPortal.Music.Database.style)pQueueItem.Data;

            Log.Debug("ProcessStyle: start itemChange.strInstrument: {0}", itemChange.strStyle);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (musicDatabase = ConnectMusic())
                    {
                        // The queued style text is upper-cased for the comparison only; an
                        // inserted row keeps the queued casing.
                        oSQLResult = musicDatabase.styles.Where(p => p.strStyle.ToUpper() == itemChange.strStyle.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    musicDatabase.styles.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                musicDatabase.styles.Add(oResult);
                            }
                        }

                        // Writes any pending insert or delete through the shared musicDatabase
                        // context before it is disposed.
                        musicDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                oResult = null;
                Log.Error("ProcessStyle: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        /// <summary>
        /// Maintains picture sub-location values, keyed by strSublocation ignoring case. Add
        /// inserts the queued object only when no row matches, Delete removes the match, and Update
        /// returns it unchanged. The result is null on a miss without Add, on a locked database, or
        /// after a logged exception.
        /// </summary>
        public static MediaPortal.Picture.Database.sublocation ProcessSubLocation(TypeQueue pQueueItem)
        {
            List<MediaPortal.Picture.Database.sublocation> oSQLResult = null;
            MediaPortal.Picture.Database.sublocation oResult = null;

            MediaPortal.Picture.Database.sublocation itemChange = (MediaPortal.Picture.Database.sublocation)pQueueItem.Data;

            Log.Debug("ProcessSubLocation: start itemChange.strSublocation: {0}", itemChange.strSublocation);

            try
            {
                if (!IsDbLocked(pQueueItem.Database))
                {
                    using (pictureDatabase = ConnectPicture())
                    {
                        // Upper-casing both sides lets a queued value match a stored one spelled
                        // with other letter case.
                        oSQLResult = pictureDatabase.sublocations.Where(p => p.strSublocation.ToUpper() == itemChange.strSublocation.ToUpper()).ToList();
                        if (oSQLResult.Count > 0)
                        {
                            oResult = oSQLResult.First();
                            switch (pQueueItem.Transaction)
                            {
                                case (int)Transaction.Delete: // Delete
                                    pictureDatabase.sublocations.Remove(oResult);
                                    break;
                                case (int)Transaction.Update: // Update
                                    break;
                            }
                        }
                        else
                        {
                            if (pQueueItem.Transaction == (int)Transaction.Add) // Insert
                            {
                                oResult = itemChange;
                                pictureDatabase.sublocations.Add(oResult);
                            }
                        }

                        // Saving inside the using block is required, since the picture context is
                        // disposed immediately afterwards.
                        pictureDatabase.SaveChanges();
                    }
                }
            }
            catch (Exception oError)
            {
                // Errors from connecting, querying or saving end here; the caller receives null
                // and the log holds the message and stack.
                oResult = null;
                Log.Error("ProcessSubLocation: exception err:{0} inner exception: {1} stack: {2}", oError.Message, oError.InnerException, oError.StackTrace);
            }

            return oResult;
        }
        #endregion

    }
}
