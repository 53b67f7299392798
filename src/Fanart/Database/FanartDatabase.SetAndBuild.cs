/*
 * Keeps the fanart tables mirrored in static in-memory lists and builds or maintains the SQLite
 * file behind them. Each Set method upserts by a natural key: it searches its list, gives a new
 * row the highest existing id plus one, adds or replaces the list entry, then queues the row with
 * an Add or Update code to DataManager, so persistence happens later on that queue, not here. The
 * Set methods read lists that InitializeData assigns, and CreateTables uses the static m_db
 * connection that BuildDatabase opens.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Threading;
using MediaPortal.GUI.Library;
using MediaPortal.Database;
using SQLite.NET;

namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext
  {
    /// <summary>
    /// Upserts a ratio keyed by exact iRatio equality and returns the cached row, or null after an
    /// exception. pItem is read before the try, so a null argument throws to the caller. On a match
    /// nothing is copied from pItem, so an Update only re-queues the stored row.
    /// </summary>
    public static ratio SetRatio(ratio pItem)
    {
      int index = -1;
      ratio retItem = null;
      int operation = -1;

      Log.Debug("SetRatio: start pItem.iRatio: {0}", pItem.iRatio);

      try
      {
        retItem = ratioList.Find(d => d.iRatio == pItem.iRatio);
        if (retItem == null)
        {
          retItem = new ratio();
          // Next id is max plus one, not count plus one, so gaps are skipped: ids 1 and 4 give 5,
          // and an empty list gives 1.
          retItem.idRatio = ratioList.Any() ? ratioList.Max(q => q.idRatio) : 0;
          retItem.idRatio++;
          retItem.iRatio = pItem.iRatio;
          operation = (int)Transaction.Add;
        }
        else
          operation = (int)Transaction.Update;

        if (operation == (int)Transaction.Add)
          ratioList.Add(retItem);
        else
        {
          // retItem was taken from this list, so the index is found and the slot receives the same
          // object it already holds.
          index = ratioList.FindIndex(d => d.idRatio == retItem.idRatio);
          ratioList[index] = retItem;
        }

        // The queued item is the same object held in the list, so both refer to one instance once
        // it is queued.
        DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.Ratio, operation, retItem));
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retItem = null;
        Log.Error("SetRatio: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return retItem;
    }

    /// <summary>
    /// Upserts a record label matched by name, ignoring case, and returns the cached row or null on
    /// failure. A null strName on pItem or on any listed row throws inside the try and yields null.
    /// </summary>
    public static recordlabel SetRecordLabel(recordlabel pItem)
    {
      int index = -1;
      recordlabel retItem = null;
      int operation = -1;

      Log.Debug("SetRecordLabel: start pItem.strName: {0}", pItem.strName);

      try
      {
        // ToUpper on both sides makes "abc" and "ABC" the same label; the first match in list
        // order wins.
        retItem = recordLabelList.Find(d => d.strName.ToUpper() == pItem.strName.ToUpper());
        if (retItem == null)
        {
          retItem = new recordlabel();
          retItem.idRecordLabel = recordLabelList.Any() ? recordLabelList.Max(q => q.idRecordLabel) : 0;
          retItem.idRecordLabel++;
          retItem.strName = pItem.strName;
          // MBId is copied only when the label is new, so a later call with a different MBId
          // leaves the stored one unchanged.
          retItem.MBId = pItem.MBId;
          operation = (int)Transaction.Add;
        }
        else
          operation = (int)Transaction.Update;

        // The timestamp is overwritten on both add and update, so every call refreshes it.
        retItem.strTimestamp = pItem.strTimestamp;

        if (operation == (int)Transaction.Add)
          recordLabelList.Add(retItem);
        else
        {
          index = recordLabelList.FindIndex(d => d.idRecordLabel == retItem.idRecordLabel);
          recordLabelList[index] = retItem;
        }

        DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.RecordLabel, operation, retItem));
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retItem = null;
        Log.Error("SetRecordLabel: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return retItem;
    }

    /// <summary>
    /// Upserts the link from an album, keyed by albumMBId ignoring case, to a record label,
    /// returning the cached row or null on failure.
    /// </summary>
    public static recordlabelalbum SetRecordLabelAlbum(recordlabelalbum pItem)
    {
      int index = -1;
      recordlabelalbum retItem = null;
      int operation = -1;

      Log.Debug("SetRecordLabelAlbum: start pItem.albumMBId: {0}", pItem.albumMBId);

      try
      {
        retItem = recordLabelAlbumList.Find(d => d.albumMBId.ToUpper() == pItem.albumMBId.ToUpper());
        if (retItem == null)
        {
          retItem = new recordlabelalbum();
          retItem.idRecordLabelAlbum = recordLabelAlbumList.Any() ? recordLabelAlbumList.Max(q => q.idRecordLabelAlbum) : 0;
          retItem.idRecordLabelAlbum++;
          retItem.albumMBId = pItem.albumMBId;
          operation = (int)Transaction.Add;
        }
        else
          operation = (int)Transaction.Update;

        // The label id is reassigned on every call, so calling again with another idRecordLabel
        // moves the album to that label.
        retItem.idRecordLabel = pItem.idRecordLabel;

        if (operation == (int)Transaction.Add)
          recordLabelAlbumList.Add(retItem);
        else
        {
          index = recordLabelAlbumList.FindIndex(d => d.idRecordLabelAlbum == retItem.idRecordLabelAlbum);
          recordLabelAlbumList[index] = retItem;
        }

        DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FanartDatabase, (int)Entity.RecordLabelAlbum, operation, retItem));
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retItem = null;
        Log.Error("SetRecordLabelAlbum: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return retItem;
    }

    /// <summary>
    /// Rebuilds the fanart SQLite file through its own context to reclaim free pages; errors are
    /// logged and not rethrown.
    /// </summary>
    public static void VacuumFanartDatabase()
    {
      try
      {
        using (FanartDatabase fanartDatabase = ConnectFanart())
        {
          // SQLite refuses VACUUM inside a transaction, which is why the command is told not to
          // open one.
          fanartDatabase.Database.ExecuteSqlCommand(TransactionalBehavior.DoNotEnsureTransaction, "VACUUM;");
          fanartDatabase.SaveChanges();
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("VacuumFanartDatabase: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Resets every cached list to empty, then, when pIsLoad is true, replaces each with rows read
    /// from the database. With false the Set methods start ids from 1 because the lists are empty.
    /// </summary>
    public static void InitializeData(bool pIsLoad)
    {
      Log.Debug("InitializeData: start");

      blacklistList = new List<blacklist>();
      categoryList = new List<category>();
      dimensionList = new List<dimension>();
      imageList = new List<image>();
      mediaList = new List<media>();
      movieCollectionFanartList = new List<moviecollectionfanart>();
      paramList = new List<param>();
      providerList = new List<provider>();
      ratioList = new List<ratio>();
      recordLabelList = new List<recordlabel>();
      recordLabelAlbumList = new List<recordlabelalbum>();

      if (pIsLoad)
      {
        blacklistList = GetBlacklistList();
        categoryList = GetCategoryList();
        dimensionList = GetDimensionList();
        imageList = GetImageList();
        mediaList = GetMediaList();
        movieCollectionFanartList = GetMovieCollectionFanartList();
        paramList = GetParamList();
        providerList = GetProviderList();
        ratioList = GetRatioList();
        recordLabelList = GetRecordLabelList();
        recordLabelAlbumList = GetRecordLabelAlbumList();
      }
    }

    /// <summary>
    /// Stores the current local date, formatted as four-digit year, two-digit month and two-digit
    /// day, under the DBUpgrade parameter, reusing the existing row if there is one.
    /// </summary>
    public static void SetVersionDateDBMain()
    {
      param par = null;
      if (HasParam("DBUpgrade"))
        par = GetParam("DBUpgrade");
      else
      {
        par = new param();
        par.strParam = "DBUpgrade";
      }
      par.strValue = DateTime.Now.ToString("yyyy-MM-dd");
      par = SetParam(par);
    }

    /// <summary>
    /// Stores the schema version under the Version parameter as major and minor joined by a dot,
    /// for example 3 and 12 give "3.12".
    /// </summary>
    public static void SetVersionDBMain(int pDBMajor, int pDBMinor)
    {
      param par = null;
      if (HasParam("Version"))
        par = GetParam("Version");
      else
      {
        par = new param();
        par.strParam = "Version";
      }
      par.strValue = pDBMajor.ToString() + "." + pDBMinor.ToString();
      par = SetParam(par);
    }

    /// <summary>
    /// Build a new fanartdatabase
    /// </summary>
    public static bool BuildDatabase(string pDatabaseName)
    {
      // Starts true and stays true when the file already exists, because then nothing is built.
      bool retValue = true;

      // A null or empty argument falls back to GetDatabaseName; either way the static
      // _databaseName is set for later use.
      if (String.IsNullOrEmpty(pDatabaseName))
        _databaseName = GetDatabaseName();
      else
        _databaseName = pDatabaseName;

      FileInfo fInfo = new FileInfo(_databaseName);

      Log.Debug("FanartDatabase: BuildDatabase: _databaseName: {0}", _databaseName);
      
      try
      {
        // Only a missing file is built; an existing database is left untouched, whatever its
        // schema.
        if (!fInfo.Exists)
        {
          // Opening the client creates the file, and m_db must be assigned before CreateTables
          // runs because that method writes through it.
          using (m_db = new SQLiteClient(_databaseName))
          {
            _dbHealth = DatabaseUtility.IntegrityCheck(m_db);
            if (!_dbHealth)
              retValue = false;
            // If the db was created, create the tables and the initial settings
            DatabaseUtility.SetPragmas(m_db);

            // Table and index creation is reached only from this path, right after the file is
            // created.
            CreateTables();
          }

          m_db.Close();
        }
      }
      catch (Exception ex)
      {
        retValue = false;
        Log.Error(ex);
      }

      Log.Debug("BuildDatabase: end");

      return retValue;
    }

    /// <summary>
    /// Create database tables.
    /// </summary>
    private static void CreateTables()
    {
      Log.Debug("CreateTables: start");

      // Each AddTable call is given the table name together with its CREATE statement. Most tables
      // use an integer primary key; param has none and depends on its unique index instead.
      DatabaseUtility.AddTable(m_db, "blacklist", "CREATE TABLE blacklist ( idBlacklist integer primary key, strOnlineName text, strFilename text)");
      DatabaseUtility.AddTable(m_db, "category", "CREATE TABLE category ( idCategory integer primary key, idParentCategory integer, strCategory text)");
      DatabaseUtility.AddTable(m_db, "dimension", "CREATE TABLE dimension ( idDimension integer primary key, iHeight integer default 0, iWidth integer default 0)");
      DatabaseUtility.AddTable(m_db, "image", "CREATE TABLE image ( idImage integer primary key, idMedia integer, idRatio integer, idDimension integer, strFilename text, strSourcePath text)");
      DatabaseUtility.AddTable(m_db, "media", "CREATE TABLE media ( idMedia integer primary key, idProvider integer, idCategory integer, idKey integer, strKey text, strLastAccess text, strTimestamp text, isAvailableRandom bool default 0, isEnabled bool default 0, isProtected bool default 0)");
      DatabaseUtility.AddTable(m_db, "moviecollectionfanart", "CREATE TABLE moviecollectionfanart ( idMovieCollectionFanart integer primary key, strName text, strTimestamp text)");
      DatabaseUtility.AddTable(m_db, "param", "CREATE TABLE param ( strParam text, strValue text)");
      DatabaseUtility.AddTable(m_db, "provider", "CREATE TABLE provider ( idProvider integer primary key, strProvider text)");
      DatabaseUtility.AddTable(m_db, "ratio", "CREATE TABLE ratio ( idRatio integer primary key, iRatio real default 0)");
      DatabaseUtility.AddTable(m_db, "recordlabel", "CREATE TABLE recordlabel ( idRecordLabel integer primary key, MBId text, strName text, strTimestamp text)");
      DatabaseUtility.AddTable(m_db, "recordlabelalbum", "CREATE TABLE recordlabelalbum ( idRecordLabelAlbum integer primary key, idRecordLabel integer, albumMBId text)");

      // Unique indexes back the natural keys used elsewhere, such as ratio.iRatio, param.strParam
      // and provider.strProvider. recordlabel.strName and recordlabelalbum.albumMBId are indexed
      // without uniqueness, so the in-memory lookups in the Set methods are what stop those from
      // repeating.
      DatabaseUtility.AddIndex(m_db, "idxblacklist_strOnlineName", "CREATE INDEX idxblacklist_strOnlineName ON blacklist (strOnlineName ASC)");
      DatabaseUtility.AddIndex(m_db, "idxblacklist_strFilename", "CREATE INDEX idxblacklist_strFilename ON blacklist (strFilename ASC)");
      DatabaseUtility.AddIndex(m_db, "idxcategory_idCategoryIdParentCategory", "CREATE UNIQUE INDEX idxcategory_idCategoryIdParentCategory ON category (idCategory ASC, idParentCategory ASC)");
      DatabaseUtility.AddIndex(m_db, "idxcategory_strCategory", "CREATE INDEX idxcategory_strCategory ON category (strCategory ASC)");
      DatabaseUtility.AddIndex(m_db, "idxdimension_iHeightiWidth", "CREATE UNIQUE INDEX idxdimension_iHeightiWidth ON dimension (iHeight ASC, iWidth ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_idMedia", "CREATE INDEX idximage_idMedia ON image (idMedia ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_idRatio", "CREATE INDEX idximage_idRatio ON image (idRatio ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_idDimension", "CREATE INDEX idximage_idDimension ON image (idDimension ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_idMediastrFilename", "CREATE INDEX idximage_idMediastrFilename ON image (idMedia ASC, strFilename ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_strFilename", "CREATE UNIQUE INDEX idximage_strFilename ON image (strFilename ASC)");
      DatabaseUtility.AddIndex(m_db, "idximage_strSourcePath", "CREATE INDEX idximage_strSourcePath ON image (strSourcePath ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmedia_idProvideridCategoryidKeystrKey", "CREATE UNIQUE INDEX idxmedia_idProvideridCategoryidKeystrKey ON media (idProvider ASC, idCategory ASC, idKey ASC, strKey ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmedia_idProvider", "CREATE INDEX idxmedia_idProvider ON media (idProvider ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmedia_idCategory", "CREATE INDEX idxmedia_idCategory ON media (idCategory ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmedia_idKey", "CREATE INDEX idxmedia_idKey ON media (idKey ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmedia_idKeystrKey", "CREATE INDEX idxmedia_idKeystrKey ON media (idKey ASC, strKey ASC)");
      DatabaseUtility.AddIndex(m_db, "idxmoviecollectionfanart_strName", "CREATE UNIQUE INDEX idxmoviecollectionfanart_strName ON moviecollectionfanart (strName ASC)");
      DatabaseUtility.AddIndex(m_db, "idxparam_strParam", "CREATE UNIQUE INDEX idxparam_strParam ON param (strParam ASC)");
      DatabaseUtility.AddIndex(m_db, "idxprovider_strProvider", "CREATE UNIQUE INDEX idxprovider_strProvider ON provider (strProvider ASC)");
      DatabaseUtility.AddIndex(m_db, "idxratio_iRatio", "CREATE UNIQUE INDEX idxratio_iRatio ON ratio (iRatio ASC)");
      DatabaseUtility.AddIndex(m_db, "idxrecordlabel_MBId", "CREATE INDEX idxrecordlabel_MBId ON recordlabel (MBId ASC)");
      DatabaseUtility.AddIndex(m_db, "idxrecordlabel_strName", "CREATE INDEX idxrecordlabel_strName ON recordlabel (strName ASC)");
      DatabaseUtility.AddIndex(m_db, "idxrecordlabelalbum_albumMBId", "CREATE INDEX idxrecordlabelalbum_albumMBId ON recordlabelalbum (albumMBId ASC)");
      DatabaseUtility.AddIndex(m_db, "idxrecordlabelalbum_idRecordLabel", "CREATE INDEX idxrecordlabelalbum_idRecordLabel ON recordlabelalbum (idRecordLabel ASC)");
    }

    /// <summary>
    /// Clear down existing fanart 
    /// </summary>
    /// <returns>bool</returns>
    public static bool ClearDownFanartDB()
    {
      // Returns true unless purging or vacuuming throws, in which case the error is logged and
      // false is returned.
      bool retBool = true;

      Log.Debug("FanartDatabase: ClearDownFanartDB: start");

      try
      {
        // Orphans are purged first so the vacuum that follows can reclaim the space they used.
        PurgeOrphanedMedia();
        DatabaseMethods.VacuumDatabase((int)ClientDatabase.FanartDatabase);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retBool = false;
        Log.Error("ClearDownFanartDB: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return retBool;
    }

  }
}
