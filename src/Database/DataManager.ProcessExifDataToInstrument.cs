/*
 * Applies queued add, update and delete requests to single tables in the picture, video, music and
 * fanart databases, with one static method per entity type. Each method casts the queue item's
 * Data to its entity and does nothing when IsDbLocked reports the item's database as locked.
 * Otherwise it opens a new context into a shared static field and looks up rows by a natural key:
 * idPicture for exifdata, exact latitude and longitude for gpslocation, and a case-insensitive
 * string for the rest. A matched row is removed on Delete and overwritten on Update for exifdata
 * and image; a new row is inserted only on Add when nothing matches. One SaveChanges commits the
 * work, and null comes back when the database is locked, when an Update or Delete finds no match,
 * or when an exception is caught.
 */
using System.Linq;
using System.Collections.Generic;

namespace MediaPortal.Database
{
  public partial class DataManager : System.IDisposable
  {
    /// <summary> Process incoming exifdata queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>exifdata result item</returns>
    public static MediaPortal.Picture.Database.exifdata ProcessExifData(TypeQueue pQueueItem)
    {
      // Holds every row whose idPicture equals the incoming one. Only the first is acted on, so
      // any extra rows for the same picture are left as they are.
      List<MediaPortal.Picture.Database.exifdata> dbItems = null;
      MediaPortal.Picture.Database.exifdata result = null;
      // The cast and the debug log that reads itemChange both sit before the try. Data of another
      // type, or a null Data, therefore throws to the caller instead of being logged and turned
      // into a null result.
      MediaPortal.Picture.Database.exifdata itemChange = (MediaPortal.Picture.Database.exifdata)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessExifData: start itemChange.idPicture: {0}", itemChange.idPicture);
      try
      {
        // When the database is reported locked, nothing is read or written and result stays null.
        // That is the same value an unmatched Delete returns, so the return value alone cannot
        // tell the two apart.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The new context is assigned to the static pictureDatabase field, and the using block
          // disposes it at the end. The field still points at the disposed context afterwards.
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching exifdata items
            dbItems = pictureDatabase.exifdatas.Where(p => p.idPicture == itemChange.idPicture).ToList();
            // Matching on idPicture makes the picture id the key. For idPicture 42, an Add inserts
            // a row only when no row for 42 exists; otherwise the stored row is returned and the
            // incoming values are dropped.
            if (dbItems.Count > 0)
            {
              // exifdata exists
              result = dbItems.First();
              // Transaction is stored as an int, so it is compared with the enum value cast to
              // int. With a row found, an Add falls through both branches and returns that row
              // unchanged.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Remove only marks the tracked row for deletion. The row is deleted when
                // SaveChanges runs below, and result still refers to the removed entity.
                pictureDatabase.exifdatas.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // dbTempItem is the same reference as result, so the values copied below are also
                // the values the caller gets back.
                MediaPortal.Picture.Database.exifdata dbTempItem = result;

                // Every reference id is copied from the incoming item onto the tracked row, so an
                // incoming zero or null replaces the stored value instead of keeping it. idPicture
                // is not copied because it was the lookup key.
                dbTempItem.idCamera = itemChange.idCamera;
                dbTempItem.idLens = itemChange.idLens;
                dbTempItem.idOrientation = itemChange.idOrientation;
                dbTempItem.idFlash = itemChange.idFlash;
                dbTempItem.idMeteringMode = itemChange.idMeteringMode;
                dbTempItem.idExposureProgram = itemChange.idExposureProgram;
                dbTempItem.idExposureMode = itemChange.idExposureMode;
                dbTempItem.idSensingMethod = itemChange.idSensingMethod;
                dbTempItem.idSceneType = itemChange.idSceneType;
                dbTempItem.idSceneCaptureType = itemChange.idSceneCaptureType;
                dbTempItem.idWhiteBalance = itemChange.idWhiteBalance;
                dbTempItem.idAuthor = itemChange.idAuthor;
                dbTempItem.idByline = itemChange.idByline;
                dbTempItem.idSoftware = itemChange.idSoftware;
                dbTempItem.idUserComment = itemChange.idUserComment;
                dbTempItem.idCopyright = itemChange.idCopyright;
                dbTempItem.idCopyrightNotice = itemChange.idCopyrightNotice;
                dbTempItem.idCountry = itemChange.idCountry;
                dbTempItem.idState = itemChange.idState;
                dbTempItem.idCity = itemChange.idCity;
                dbTempItem.idSublocation = itemChange.idSublocation;
                dbTempItem.idISO = itemChange.idISO;
                dbTempItem.idExposureTime = itemChange.idExposureTime;
                dbTempItem.idExposureCompensation = itemChange.idExposureCompensation;
                dbTempItem.idFStop = itemChange.idFStop;
                dbTempItem.idShutterSpeed = itemChange.idShutterSpeed;
                dbTempItem.idFocalLength = itemChange.idFocalLength;
                dbTempItem.idFocalLength35mm = itemChange.idFocalLength35mm;
                // HDR is the only copied field not named as an id, and it is overwritten the same
                // way as the others.
                dbTempItem.HDR = itemChange.HDR;
                dbTempItem.idGPSLocation = itemChange.idGPSLocation;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add exifdata
              result = itemChange;
              // The caller's own instance becomes the new tracked row, so the object returned is
              // the one that was passed in through Data.
              pictureDatabase.exifdatas.Add(result);
            }

            // SaveChanges runs on every path inside the block, including paths that changed
            // nothing, so an unmatched Update or Delete still makes one commit call with no work
            // in it.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception from the query, the change or the commit sets result to null, even when a
        // row was already marked for adding or removal. The using block has disposed the context
        // by then, so its pending in-memory changes are gone.
        result = null;
        // The exception is swallowed here, so this log entry is the only record of its message,
        // inner exception and stack trace.
        MediaPortal.GUI.Library.Log.Error("ProcessExifData: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the stored row when one matched, the incoming item after an Add, or null when the
      // database is locked, nothing matched an Update or Delete, or an exception was caught.
      return result;
    }

    /// <summary> Process incoming exposurecompensation queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>exposurecompensation result item</returns>
    public static MediaPortal.Picture.Database.exposurecompensation ProcessExposureCompensation(TypeQueue pQueueItem)
    {
      // Rows are compared by their text, so this list holds every stored spelling that upper-cases
      // to the incoming value.
      List<MediaPortal.Picture.Database.exposurecompensation> dbItems = null;
      MediaPortal.Picture.Database.exposurecompensation result = null;
      // As in ProcessExifData, a Data of the wrong type fails here, outside the try, so the caller
      // sees the exception.
      MediaPortal.Picture.Database.exposurecompensation itemChange = (MediaPortal.Picture.Database.exposurecompensation)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessExposureCompensation: start itemChange.strExposureCompensation: {0}", itemChange.strExposureCompensation);
      try
      {
        // A locked database skips both the lookup and the commit, and null is returned.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // This uses the same shared pictureDatabase field as ProcessExifData, and the field is
          // replaced and disposed on each call.
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching exposurecompensation items
            dbItems = pictureDatabase.exposurecompensations.Where(p => p.strExposureCompensation.ToUpper() == itemChange.strExposureCompensation.ToUpper()).ToList();
            // Both sides are upper-cased before comparing, so "AUTO" and "Auto" count as the same
            // value. An Add of either returns the row already stored instead of inserting a second
            // one.
            if (dbItems.Count > 0)
            {
              // exposurecompensation exists
              result = dbItems.First();
              // Only Delete changes a matched lookup row here. Any other transaction returns the
              // stored row as found.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.exposurecompensations.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add exposurecompensation
              result = itemChange;
              // The new row keeps the exact casing of the incoming text, and later lookups still
              // match it case-insensitively.
              pictureDatabase.exposurecompensations.Add(result);
            }

            // Commits the removal or insertion. When nothing was marked, the call has nothing to
            // write.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // A failed lookup or commit returns null, the same value as a locked database.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessExposureCompensation: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // For Add, the returned object is the caller's instance when the value was new and the
      // stored row when it already existed.
      return result;
    }

    /// <summary> Process incoming exposuremode queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>exposuremode result item</returns>
    public static MediaPortal.Picture.Database.exposuremode ProcessExposureMode(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.exposuremode> dbItems = null;
      MediaPortal.Picture.Database.exposuremode result = null;
      // The cast assumes the queue producer put an exposuremode in Data for this method.
      MediaPortal.Picture.Database.exposuremode itemChange = (MediaPortal.Picture.Database.exposuremode)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessExposureMode: start itemChange.strExposureMode: {0}", itemChange.strExposureMode);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching exposuremode items
            dbItems = pictureDatabase.exposuremodes.Where(p => p.strExposureMode.ToUpper() == itemChange.strExposureMode.ToUpper()).ToList();
            // For a value stored as "Manual", an incoming "manual" matches here through the
            // upper-case comparison.
            if (dbItems.Count > 0)
            {
              // exposuremode exists
              result = dbItems.First();
              // Delete removes the first matching row only; any other rows that upper-case to the
              // same text stay.
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.exposuremodes.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add exposuremode
              result = itemChange;
              // Reached only for an Add with no case-insensitive match, so duplicates differing
              // only in case are not created by this path.
              pictureDatabase.exposuremodes.Add(result);
            }

            // Called even for a Delete or Update that found nothing.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Nulls the result on any exception, after the context has been disposed.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessExposureMode: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // null also covers an Update or Delete that found no matching row.
      return result;
    }

    /// <summary> Process incoming exposureprogram queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>exposureprogram result item</returns>
    public static MediaPortal.Picture.Database.exposureprogram ProcessExposureProgram(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.exposureprogram> dbItems = null;
      MediaPortal.Picture.Database.exposureprogram result = null;
      // Data must hold an exposureprogram. The debug log reads its text field before any database
      // work starts.
      MediaPortal.Picture.Database.exposureprogram itemChange = (MediaPortal.Picture.Database.exposureprogram)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessExposureProgram: start itemChange.strExposureProgram: {0}", itemChange.strExposureProgram);
      try
      {
        // Nothing is queried, removed or saved while the database is reported locked.
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching exposureprogram items
            dbItems = pictureDatabase.exposureprograms.Where(p => p.strExposureProgram.ToUpper() == itemChange.strExposureProgram.ToUpper()).ToList();
            // Any row whose text upper-cases to the incoming value counts as the existing entry.
            if (dbItems.Count > 0)
            {
              // exposureprogram exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.exposureprograms.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add exposureprogram
              result = itemChange;
              // Inserts the caller's instance as the new row.
              pictureDatabase.exposureprograms.Add(result);
            }

            // Single commit point for both the removal and the insertion branches.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Errors are reported only through the log below; the caller sees null.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessExposureProgram: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return result;
    }

    /// <summary> Process incoming exposuretime queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>exposuretime result item</returns>
    public static MediaPortal.Picture.Database.exposuretime ProcessExposureTime(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.exposuretime> dbItems = null;
      MediaPortal.Picture.Database.exposuretime result = null;
      // The incoming text is the only key used for matching. No id on the item takes part in the
      // lookup.
      MediaPortal.Picture.Database.exposuretime itemChange = (MediaPortal.Picture.Database.exposuretime)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessExposureTime: start itemChange.strExposureTime: {0}", itemChange.strExposureTime);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching exposuretime items
            dbItems = pictureDatabase.exposuretimes.Where(p => p.strExposureTime.ToUpper() == itemChange.strExposureTime.ToUpper()).ToList();
            // Found rows make an Add return the stored entry, so repeated queue items for the same
            // exposure time insert at most one row.
            if (dbItems.Count > 0)
            {
              // exposuretime exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // The removal takes effect at SaveChanges, and the removed entity is still
                // returned.
                pictureDatabase.exposuretimes.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add exposuretime
              result = itemChange;
              // Tracked from here, so SaveChanges below writes it.
              pictureDatabase.exposuretimes.Add(result);
            }

            // One commit covers whichever single change was made above.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception returns null to the caller.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessExposureTime: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the matched, added or removed row, or null.
      return result;
    }

    /// <summary> Process incoming flash queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>flash result item</returns>
    public static MediaPortal.Picture.Database.flash ProcessFlash(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.flash> dbItems = null;
      MediaPortal.Picture.Database.flash result = null;
      // Data must hold a flash. The table behind it is reached through the flashes set.
      MediaPortal.Picture.Database.flash itemChange = (MediaPortal.Picture.Database.flash)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessFlash: start itemChange.strFlash: {0}", itemChange.strFlash);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching flash items
            dbItems = pictureDatabase.flashes.Where(p => p.strFlash.ToUpper() == itemChange.strFlash.ToUpper()).ToList();
            // Matching is by upper-cased text, so flash descriptions that differ only in letter
            // case share one row.
            if (dbItems.Count > 0)
            {
              // flash exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Deletes the first case-insensitive match only.
                pictureDatabase.flashes.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add flash
              result = itemChange;
              // Only an Add with no existing match inserts anything.
              pictureDatabase.flashes.Add(result);
            }

            // Runs on every unlocked path, even when no change was queued.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any failure returns null, and the details go to the error log.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessFlash: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // null means locked, unmatched or failed.
      return result;
    }

    /// <summary> Process incoming focallength queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>focallength result item</returns>
    public static MediaPortal.Picture.Database.focallength ProcessFocalLength(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.focallength> dbItems = null;
      MediaPortal.Picture.Database.focallength result = null;
      // A cast failure here throws to the caller, because it happens before the try.
      MediaPortal.Picture.Database.focallength itemChange = (MediaPortal.Picture.Database.focallength)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessFocalLength: start itemChange.strFocalLength: {0}", itemChange.strFocalLength);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching focallength items
            dbItems = pictureDatabase.focallengths.Where(p => p.strFocalLength.ToUpper() == itemChange.strFocalLength.ToUpper()).ToList();
            // For a stored "50 mm", an incoming "50 MM" matches and is treated as existing.
            if (dbItems.Count > 0)
            {
              // focallength exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.focallengths.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add focallength
              result = itemChange;
              // A value not yet stored is inserted with the caller's casing.
              pictureDatabase.focallengths.Add(result);
            }

            // Writes the queued change, if any, to the picture database.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Clears result so a half-done change is never returned as a success.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessFocalLength: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return result;
    }

    /// <summary> Process incoming focallength35mm queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>focallength35mm result item</returns>
    public static MediaPortal.Picture.Database.focallength35mm ProcessFocalLength35mm(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.focallength35mm> dbItems = null;
      MediaPortal.Picture.Database.focallength35mm result = null;
      // Kept in its own table, separate from focallength, so the two values are matched and stored
      // independently.
      MediaPortal.Picture.Database.focallength35mm itemChange = (MediaPortal.Picture.Database.focallength35mm)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessFocalLength35mm: start itemChange.strFocalLength35mm: {0}", itemChange.strFocalLength35mm);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching focallength35mm items
            dbItems = pictureDatabase.focallength35mms.Where(p => p.strFocalLength35mm.ToUpper() == itemChange.strFocalLength35mm.ToUpper()).ToList();
            // The comparison uses the upper-cased text of strFocalLength35mm on both sides.
            if (dbItems.Count > 0)
            {
              // focallength35mm exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Removing marks the first match only; the delete happens in the commit below.
                pictureDatabase.focallength35mms.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add focallength35mm
              result = itemChange;
              // The inserted row is the caller's object itself.
              pictureDatabase.focallength35mms.Add(result);
            }

            // Also called when nothing matched, so a stray Update or Delete costs one empty
            // commit.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Returns null on any exception.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessFocalLength35mm: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return result;
    }

    /// <summary> Process incoming fstop queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>fstop result item</returns>
    public static MediaPortal.Picture.Database.fstop ProcessFStop(TypeQueue pQueueItem)
    {
      List<MediaPortal.Picture.Database.fstop> dbItems = null;
      MediaPortal.Picture.Database.fstop result = null;
      // Data must be an fstop; the debug line logs its text before the lock check.
      MediaPortal.Picture.Database.fstop itemChange = (MediaPortal.Picture.Database.fstop)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessFStop: start itemChange.strFStop: {0}", itemChange.strFStop);
      try
      {
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching fstop items
            dbItems = pictureDatabase.fstops.Where(p => p.strFStop.ToUpper() == itemChange.strFStop.ToUpper()).ToList();
            // An incoming "F/2.8" matches a stored "f/2.8", because the comparison is done on
            // upper-cased text.
            if (dbItems.Count > 0)
            {
              // fstop exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                pictureDatabase.fstops.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add fstop
              result = itemChange;
              // Only an Add for a value not yet stored inserts a row.
              pictureDatabase.fstops.Add(result);
            }

            // One commit per call, whichever branch ran.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception gives null, indistinguishable from a locked database.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessFStop: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the found, added or removed fstop, or null.
      return result;
    }

    /// <summary> Process incoming gpslocation queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>gpslocation result item</returns>
    public static MediaPortal.Picture.Database.gpslocation ProcessGPSLocation(TypeQueue pQueueItem)
    {
      // Holds every row whose latitude and longitude both equal the incoming pair.
      List<MediaPortal.Picture.Database.gpslocation> dbItems = null;
      MediaPortal.Picture.Database.gpslocation result = null;
      // The debug line below reads both coordinates, so a null Data fails there, before the try.
      MediaPortal.Picture.Database.gpslocation itemChange = (MediaPortal.Picture.Database.gpslocation)pQueueItem.Data;
      // Both coordinates are logged because, unlike the text tables, this entity is keyed by a
      // pair of values.
      MediaPortal.GUI.Library.Log.Debug("ProcessGPSLocation: start itemChange.Latitude: {0} - itemChange.Longitude: {1}", itemChange.Latitude, itemChange.Longitude);
      try
      {
        // No lookup or commit happens while the database is reported locked.
        if (!IsDbLocked(pQueueItem.Database))
        {
          using (pictureDatabase = ConnectPicture())
          {
            // get the matching gpslocation items
            dbItems = pictureDatabase.gpslocations.Where(p => p.Latitude == itemChange.Latitude && p.Longitude == itemChange.Longitude).ToList();
            // Coordinates must be exactly equal, with no tolerance. A latitude of 51.5 and one of
            // 51.50001 are treated as different locations, so an Add of the second inserts a new
            // row.
            if (dbItems.Count > 0)
            {
              // gpslocation exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Deletes the first row with that exact coordinate pair.
                pictureDatabase.gpslocations.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add gpslocation
              result = itemChange;
              // Inserts the caller's location only when no exact coordinate match exists.
              pictureDatabase.gpslocations.Add(result);
            }

            // Commits the removal or insertion to the picture database.
            pictureDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception returns null.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessGPSLocation: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the matched, added or removed location, or null.
      return result;
    }

    /// <summary> Process incoming genre queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>genre result item</returns>
    public static MediaPortal.Video.Database.genre ProcessGenre(TypeQueue pQueueItem)
    {
      // Genres live in the video database, so this method opens a video context instead of a
      // picture context.
      List<MediaPortal.Video.Database.genre> dbItems = null;
      MediaPortal.Video.Database.genre result = null;
      // The debug line logs both idGenre and strGenre, but only strGenre is used for matching
      // below.
      MediaPortal.Video.Database.genre itemChange = (MediaPortal.Video.Database.genre)pQueueItem.Data;
      // Logging reads the item before the try, so a null Data throws to the caller.
      MediaPortal.GUI.Library.Log.Debug("ProcessGenre: start itemChange.idGenre: {0} - itemChange.strGenre: {1}", itemChange.idGenre, itemChange.strGenre);
      try
      {
        // A locked database returns null without touching the video context.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The static videoDatabase field is replaced by the new context and disposed when the
          // block ends.
          using (videoDatabase = ConnectVideo())
          {
            // get the matching genre items
            dbItems = videoDatabase.genres.Where(p => p.strGenre.ToUpper() == itemChange.strGenre.ToUpper()).ToList();
            // An incoming idGenre plays no part here: a genre with a different id but the same
            // text, ignoring case, counts as existing, and the stored row is returned.
            if (dbItems.Count > 0)
            {
              // genre exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                videoDatabase.genres.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add genre
              result = itemChange;
              // Only an Add for a genre name not yet stored inserts the caller's instance.
              videoDatabase.genres.Add(result);
            }

            // Commits through the video context on every unlocked path.
            videoDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any failure returns null, and the details go to the error log.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessGenre: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the found, added or removed genre, or null.
      return result;
    }

    /// <summary> Process incoming genremusic queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>genremusic result item</returns>
    public static MediaPortal.Music.Database.genremusic ProcessGenreMusic(TypeQueue pQueueItem)
    {
      List<MediaPortal.Music.Database.genremusic> dbItems = null;
      MediaPortal.Music.Database.genremusic result = null;
      // Music genres use a separate entity and table from the video genres handled above.
      MediaPortal.Music.Database.genremusic itemChange = (MediaPortal.Music.Database.genremusic)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessGenreMusic: start itemChange.strGenre: {0}", itemChange.strGenre);
      try
      {
        // Skips the music database entirely while locked.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Replaces the static musicDatabase field, which ProcessInstrument also uses.
          using (musicDatabase = ConnectMusic())
          {
            // get the matching genremusic items
            dbItems = musicDatabase.genremusics.Where(p => p.strGenre.ToUpper() == itemChange.strGenre.ToUpper()).ToList();
            // Matching is case-insensitive on strGenre, the same rule the video genre method uses,
            // but against the music table.
            if (dbItems.Count > 0)
            {
              // genremusic exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                musicDatabase.genremusics.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add genremusic
              result = itemChange;
              // Inserts the caller's music genre when no case-insensitive match exists.
              musicDatabase.genremusics.Add(result);
            }

            // One commit per call through the music context.
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception returns null.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessGenreMusic: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      return result;
    }

    /// <summary> Process incoming image queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>image result item</returns>
    public static MediaPortal.Fanart.Database.image ProcessImage(TypeQueue pQueueItem)
    {
      // Images are matched by file name against the fanart database.
      List<MediaPortal.Fanart.Database.image> dbItems = null;
      MediaPortal.Fanart.Database.image result = null;
      // The cast and the log of strFilename run before the try, so a bad Data fails there, outside
      // the catch.
      MediaPortal.Fanart.Database.image itemChange = (MediaPortal.Fanart.Database.image)pQueueItem.Data;
      // Logs the file name being processed.
      MediaPortal.GUI.Library.Log.Debug("ProcessImage: start itemChange.strFilename: {0}", itemChange.strFilename);
      try
      {
        // A locked database returns null with no query.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // The static fanartDatabase field is replaced and then disposed at the end of the block.
          using (fanartDatabase = ConnectFanart())
          {
            // get the matching image items
            dbItems = fanartDatabase.images.Where(p => p.strFilename.ToUpper() == itemChange.strFilename.ToUpper()).ToList();
            // File names match regardless of case, so "Poster.JPG" and "poster.jpg" resolve to the
            // same row.
            if (dbItems.Count > 0)
            {
              // image exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Deleting is keyed on the file name only; the other incoming fields are ignored.
                fanartDatabase.images.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
                // dbTempItem aliases result, so the caller gets back the updated row.
                MediaPortal.Fanart.Database.image dbTempItem = result;

                // Update copies only the ratio, the dimension and the source path; strFilename
                // stays as stored, because it is the lookup key.
                dbTempItem.idRatio = itemChange.idRatio;
                dbTempItem.idDimension = itemChange.idDimension;
                // The source path is overwritten even when the incoming value is null or empty.
                dbTempItem.strSourcePath = itemChange.strSourcePath;
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add image
              result = itemChange;
              // A new file name is inserted as the caller's instance.
              fanartDatabase.images.Add(result);
            }

            // Saves the update, removal or insertion through the fanart context.
            fanartDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception returns null, after the context has been disposed.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessImage: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the updated, found, added or removed image, or null.
      return result;
    }

    /// <summary> Process incoming instrument queue item</summary>
    /// <param name="pQueueItem">TypeQueue queue item to process</param>
    /// <returns>instrument result item</returns>
    public static MediaPortal.Music.Database.instrument ProcessInstrument(TypeQueue pQueueItem)
    {
      List<MediaPortal.Music.Database.instrument> dbItems = null;
      MediaPortal.Music.Database.instrument result = null;
      // Data must hold a music instrument, and the log line reads strInstrument before the try.
      MediaPortal.Music.Database.instrument itemChange = (MediaPortal.Music.Database.instrument)pQueueItem.Data;
      MediaPortal.GUI.Library.Log.Debug("ProcessInstrument: start itemChange.strInstrument: {0}", itemChange.strInstrument);
      try
      {
        // Nothing happens while the database is reported locked.
        if (!IsDbLocked(pQueueItem.Database))
        {
          // Shares the static musicDatabase field with ProcessGenreMusic; each call replaces and
          // disposes it.
          using (musicDatabase = ConnectMusic())
          {
            // get the matching instrument items
            dbItems = musicDatabase.instruments.Where(p => p.strInstrument.ToUpper() == itemChange.strInstrument.ToUpper()).ToList();
            // Instrument names match case-insensitively, so "Piano" and "PIANO" share one row.
            if (dbItems.Count > 0)
            {
              // instrument exists
              result = dbItems.First();
              if (pQueueItem.Transaction == (int)Transaction.Delete)
              {
                // Only the first case-insensitive match is deleted.
                musicDatabase.instruments.Remove(result);
              }
              else if (pQueueItem.Transaction == (int)Transaction.Update)
              {
              }
            }
            else if (pQueueItem.Transaction == (int)Transaction.Add)
            {
              // add instrument
              result = itemChange;
              // Inserts the caller's instrument when its name is new.
              musicDatabase.instruments.Add(result);
            }

            // Commits through the music context, even when nothing changed.
            musicDatabase.SaveChanges();
          }
        }
      }
      catch (System.Exception exc)
      {
        // Any exception returns null, and the details go to the error log.
        result = null;
        MediaPortal.GUI.Library.Log.Error("ProcessInstrument: exception err:{0} inner exception: {1} stack: {2}", exc.Message, exc.InnerException, exc.StackTrace);
      }
      // Returns the matched, added or removed instrument, or null.
      return result;
    }
  }
}
