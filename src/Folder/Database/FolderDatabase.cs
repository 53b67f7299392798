/*
 * Stores per-folder settings in a SQLite file and keeps two static in-memory lists, one for paths
 * and one for settings, as the working copy. Lookups, adds and deletes run against those lists,
 * and each change is also queued to DataManager as an add, update or delete for the database.
 * BuildDatabase() creates the file and schema when the file is missing. InitializeData must then
 * run before any lookup, because the lookups dereference tblPathList and tblSettingList. Setting
 * values are XML text keyed by path id and tag name, and GetFolderSetting falls back to parent
 * folders and then to "root".
 */
#region Usings

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Serialization;
using System.Data.Entity;

using MediaPortal.Configuration;
using MediaPortal.Database;
using MediaPortal.GUI.Library;
using MediaPortal.Util;

using SQLite.NET;

#endregion
namespace MediaPortal.Folder.Database
{
  /// <summary>
  /// Entity Framework context over the folder settings file. Instances are short-lived and only
  /// load the two tables; the static members work on the cached lists instead.
  /// </summary>
  [DbConfigurationType(typeof(SQLiteDatabaseConfiguration))]
  public class FolderDatabase : DbContext
  {
    #region vars

    /// <summary>
    /// Read and written through PropFolderDatabase and cleared by DisconnectFolder; ConnectFolder
    /// never assigns it.
    /// </summary>
    private static FolderDatabase folderDatabase;
    private static string _databaseName = String.Empty; // holds the filename of the database
    private static bool _dbHealth = false; // set in BuildDatabase from the integrity check of the database
    /// <summary>
    /// SQLite.NET client, assigned only while BuildDatabase(string) creates the schema; the static
    /// Dispose closes it.
    /// </summary>
    public static SQLiteClient m_db = null; // SQLite.NET client
    /// <summary>
    /// "name=FolderDatabase" makes Entity Framework look up a connection string of that name in the
    /// application configuration; ConnectFolder then replaces the connection string with the
    /// resolved file path.
    /// </summary>
    public FolderDatabase()
      : base("name=FolderDatabase")
    {
    }

    /// <summary>
    /// Read by GetTblPathList to fill tblPathList; maps to the tblPath table created in
    /// BuildDatabase(string).
    /// </summary>
    public virtual DbSet<tblPath> tblPaths { get; set; }

    /// <summary>
    /// Read by GetTblSettingList to fill tblSettingList; maps to the tblSetting table.
    /// </summary>
    public virtual DbSet<tblSetting> tblSettings { get; set; }

    /// <summary>
    /// Left empty, so the model follows Entity Framework conventions only.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
    }
    #endregion

    #region GET Tables

    /// <summary>
    /// Loads every path row through a fresh context. Returns null on failure, and InitializeData
    /// stores that null as tblPathList, so later lookups throw and end in their own catch blocks.
    /// </summary>
    public static List<tblPath> GetTblPathList()
    {
      List<tblPath> retList = new List<tblPath>();

      try
      {
        using (FolderDatabase folderDatabase = ConnectFolder())
        {
          // ToList materializes the whole table before the context is disposed at the end of the
          // using block.
          retList = folderDatabase.tblPaths.Select(p => p).ToList();
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        // Null marks a failed read, as distinct from an empty table, which returns an empty list.
        retList = null;
        Log.Error("GetTblPathList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
      }
      return retList;
    }

    /// <summary>
    /// Same pattern as GetTblPathList, for the settings table: null on failure, empty list for an
    /// empty table.
    /// </summary>
    public static List<tblSetting> GetTblSettingList()
    {
      List<tblSetting> retList = new List<tblSetting>();

      try
      {
        using (FolderDatabase folderDatabase = ConnectFolder())
        {
          retList = folderDatabase.tblSettings.Select(p => p).ToList();
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retList = null;
        Log.Error("GetTblSettingList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
      }
      return retList;
    }

    #endregion

    #region Methods

    /// <summary>
    /// Shared static slot for a context; callers must assign it themselves.
    /// </summary>
    public static FolderDatabase PropFolderDatabase
    {
      get { return folderDatabase; }
      set { folderDatabase = value; }
    }

    public static string DatabaseName
    {
      get { return _databaseName; }
    }

    public static bool DbHealth
    {
      get { return _dbHealth; }
    }

    /// <summary>
    /// Cached copy of tblPath. Every lookup, add and delete below reads or mutates this list, and
    /// it is null until InitializeData runs.
    /// </summary>
    public static List<tblPath> tblPathList { get; set; }

    /// <summary>
    /// Cached copy of tblSetting, used the same way as tblPathList; each entry points to its path
    /// through idPath.
    /// </summary>
    public static List<tblSetting> tblSettingList { get; set; }

    /// <summary>
    /// Method for disconnect the connection to FolderDatabase
    /// </summary>
    /// <returns></returns>
    public static FolderDatabase DisconnectFolder()
    {
      // Release the connection context
      if (folderDatabase != null)
      {
        // Drops the shared reference and forces a collection so pending finalizers run. The method
        // then returns null in every case.
        folderDatabase = null;
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
      return folderDatabase;
    }

    /// <summary>
    /// Method for connect to the FolderDatabase
    /// </summary>
    /// <returns></returns>
    public static FolderDatabase ConnectFolder()
    {
      // Returns a new context on every call. The caller owns it and must dispose it, as
      // GetTblPathList and GetTblSettingList do with using.
      FolderDatabase folderdb = new FolderDatabase();
      // Uses the forward-slash path that BuildDatabase() stores in StorageHelper.FolderDatabase,
      // so BuildDatabase() must run first. The options turn off the rollback journal and
      // synchronous disk writes and set a 10000-page cache of 4096-byte pages.
      folderdb.Database.Connection.ConnectionString = string.Format(@"data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.FolderDatabase);
      // Command timeout of 900 seconds, which is 15 minutes.
      folderdb.Database.CommandTimeout = 900;
      return folderdb;
    }

    /// <summary>
    /// Method for dispose the FolderDatabase
    /// </summary>
    public static void Dispose()
    {
      // Releases the client left by BuildDatabase(string). Resetting it to null makes repeated
      // calls do nothing.
      if (m_db != null)
      {
        m_db.Close();
        m_db.Dispose();
        m_db = null;
      }
    }

    /// <summary>
    /// Resolves the configured file and records it in StorageHelper in both backslash and
    /// forward-slash forms. It creates the file and schema only when the file is absent. Returns
    /// true when the file already existed or was built without error, and false when building
    /// failed or threw.
    /// </summary>
    public static bool BuildDatabase()
    {
      bool folderDatabaseExists = true;

      bool isRemoteDatabase = false;
      FileInfo newDBFile = null;
      string databaseName = null;

      Log.Debug("FolderDatabase: BuildDatabase: start");
      try
      {
        StorageHelper.FolderDatabaseDisk = GetDatabaseName();
        // The forward-slash form goes into ConnectFolder's connection string; the backslash form
        // is used for the file system checks below.
        StorageHelper.FolderDatabase = StorageHelper.FolderDatabaseDisk.Replace(@"\", @"/");

        databaseName = StorageHelper.FolderDatabaseDisk;
        _databaseName = databaseName;

        Log.Debug("FolderDatabase: BuildDatabase: _databaseName: {0}", databaseName);

        FileInfo folderData = new FileInfo(StorageHelper.FolderDatabaseDisk);
        DirectoryInfo folderDI = new DirectoryInfo(folderData.DirectoryName);
        string root = folderData.DirectoryName;

        // A failure to create the folder is only logged, so the method continues and any resulting
        // error surfaces from the creation step.
        try
        {
          if (!folderDI.Exists)
          {
            folderDI.Create();
          }
        }
        catch (Exception ex)
        {
          Log.Error("FolderDatabase: BuildDatabase: Open: {0}", ex.Message);
        }

        if (!folderData.Exists)
        {
          // Any path containing a double backslash is treated as remote. The schema is built in
          // the application base directory under the same file name, and a leftover local copy is
          // deleted first so the build starts from no file.
          if (StorageHelper.FolderDatabaseDisk.Contains(@"\\"))
          {
            isRemoteDatabase = true;
            databaseName = AppDomain.CurrentDomain.BaseDirectory + "FolderDatabase3.db3";
            newDBFile = new FileInfo(databaseName);
            if (newDBFile.Exists)
            {
              newDBFile.Delete();
            }
          }
          else
          {
            isRemoteDatabase = false;
            databaseName = StorageHelper.FolderDatabaseDisk;
          }

          Log.Debug("FolderDatabase: BuildDatabase: databaseName: {0} - isRemoteDatabase: {1}", databaseName,
                             isRemoteDatabase);
          Log.Info("Open FolderDatabase");

          // BuildDatabase(string) overwrites _databaseName with the path it is given, so in the
          // remote case DatabaseName reports the local build path. Its false result, from a failed
          // integrity check or an exception, becomes this method's result.
          folderDatabaseExists = BuildDatabase(databaseName);
          System.Threading.Thread.Sleep(TimeSpan.FromMilliseconds(250));

          if (isRemoteDatabase && newDBFile != null)
          {
            // Moves the locally built file to the configured share location, which was checked
            // above and found not to exist.
            newDBFile.MoveTo(StorageHelper.FolderDatabaseDisk);
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        folderDatabaseExists = false;
        Log.Error(ex);
      }
      Log.Debug("BuildDatabase: end");
      return folderDatabaseExists;
    }

    /// <summary>
    /// gets the database filename (incl. path)
    /// </summary>
    /// <returns>database filename</returns>
    public static string GetDatabaseName()
    {
      // Combines the configured database directory with the fixed file name "FolderDatabase3.db3".
      return Config.GetFile(Config.Dir.Database, "FolderDatabase3.db3");
    }

    #endregion

    #region Public methods Folder

    /// <summary>
    /// Serializes Value as XML of the given type and stores it under the path and Key. It creates
    /// the path row when needed and overwrites an existing setting whose tag matches Key
    /// case-insensitively. "Files:root" is only mapped to "root" inside SetTblPath when a new row
    /// is requested, and that call then returns the existing root row.
    /// </summary>
    public static void AddFolderSetting(string strPath, string Key, Type type, object Value)
    {
      List<tblSetting> tblSettingItems = new List<tblSetting>();
      tblSetting tblSettingItem = null;
      tblPath pathItem = null;

      Log.Debug("AddFolderSetting: start pPath: {0} - Key: {1}", strPath, Key);

      // Normalized through RemoveTrailingSlash, as in the Get and Delete methods, so all of them
      // look up the same stored text.
      strPath = Util.Utils.RemoveTrailingSlash(strPath);

      string MyKey = Key;
      if (HasTblPath(strPath))
      {
        pathItem = GetTblPath(strPath);
      }
      else
      {
        pathItem = new tblPath();
        pathItem.strPath = strPath;

        pathItem = SetTblPath(pathItem);
      }

      try
      {
        // pathItem is null only when SetTblPath failed; the setting is then skipped without any
        // further log entry.
        if (pathItem != null)
        {
          XmlSerializer xmlSerializer = new XmlSerializer(type);
          using (MemoryStream tr = new MemoryStream())
          {
            using (TextWriter tw = new StreamWriter(tr))
            {
              xmlSerializer.Serialize(tw, Value);
              // Flush pushes the serialized text into the MemoryStream before it is rewound and
              // read back as a string.
              tw.Flush();

              tr.Seek(0, SeekOrigin.Begin);
              using (TextReader textReader = new StreamReader(tr))
              {
                string strBuffer = textReader.ReadToEnd();

                // An existing setting keeps its idSetting and gets a new value. Otherwise a new
                // row is built, and SetTblSetting assigns its id.
                if (HasTblSetting(pathItem.idPath, MyKey))
                {
                  tblSettingItem = GetTblSetting(pathItem.idPath, MyKey);
                }
                else
                {
                  tblSettingItem = new tblSetting();
                  tblSettingItem.idPath = pathItem.idPath;
                  tblSettingItem.tagName = MyKey;
                }
                tblSettingItem.tagValue = strBuffer;

                // SetTblSetting updates tblSettingList and queues either an Add or an Update for
                // the database.
                tblSettingItem = SetTblSetting(tblSettingItem);
              }
            }
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("FolderDatabase: AddFolderSetting: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Looks up Key for strPath and walks up parent folders until a folder holding the setting is
    /// found, then falls back to "root". Value stays null when nothing is found or deserialization
    /// fails. Each path visited without a row gets a new tblPath row, which is queued for insert.
    /// </summary>
    public static void GetFolderSetting(string strPath, string Key, Type type, out object Value)
    {
      Value = null;
      List<tblSetting> tblSettingItems = new List<tblSetting>();
      tblPath pathItem = null;

      Log.Debug("GetFolderSetting: start pPath: {0} - Key: {1}", strPath, Key);

      // Null, empty, "root" and "Files:root" all collapse to "root", which is the final fallback
      // of the parent walk.
      if (string.IsNullOrEmpty(strPath) || strPath == "root" || strPath == "Files:root")
      {
        strPath = "root";
      }

      string PathFiltered = strPath = Util.Utils.RemoveTrailingSlash(strPath);
      string KeyFiltered = Key;

      if (HasTblPath(strPath))
      {
        pathItem = GetTblPath(strPath);
      }
      else
      {
        pathItem = new tblPath();
        pathItem.strPath = strPath;

        pathItem = SetTblPath(pathItem);
      }

      try
      {
        // Matches the tag name case-insensitively within this path's id only; inherited values are
        // found through the recursive calls below.
        tblSettingItems = tblSettingList.Where(p => p.idPath == pathItem.idPath && p.tagName.ToUpper() == KeyFiltered.ToUpper()).ToList();
        if (tblSettingItems.Count == 0)
        {
          //Get the parent path for this one
          //Root or already Root, just exit, we don't have anything better in the database
          int index = PathFiltered.LastIndexOf("\\");
          // Trace for "C:\Music\Rock": index 8 > 1, so the retry uses "C:\Music", then "C:". That
          // last path has index -1, so the search goes to root. For "\\srv\share\dir" the index is
          // 11 > 5, giving "\\srv\share", whose index is 5, so it goes to root. A one-character
          // path makes Substring throw; the outer catch logs this and Value stays null.
          if ((PathFiltered.Substring(1, 1) == ":" && index > 1) || (PathFiltered.Substring(0, 1) == "\\" && index > 5))
          {
            //we have a parent, retry with the new path
            string id = PathFiltered.Substring(0, index);
            Log.Debug("GetFolderSetting: {1} not found, trying the parent {0}", id, PathFiltered);

            // The recursive call writes straight into the same out parameter, so whatever a parent
            // yields is the result here.
            GetFolderSetting(id, Key, type, out Value);
          }
          else
          {
            // When root itself lacks the setting, the search ends with Value null, which stops the
            // recursion.
            if (PathFiltered != "root")
            {
              Log.Debug("GetFolderSetting: {0} parent not found. Trying the root.", PathFiltered);

              GetFolderSetting("root", Key, type, out Value);
              return;
            }
          }
        }
        else
        {
          // If duplicates exist, only the first matching row is used.
          string strBuffer = tblSettingItems.First().tagValue;
          Log.Debug("GetFolderSetting: {0} found.", PathFiltered);
          // Writes the stored XML into a stream and rewinds it for the serializer. A
          // deserialization error is logged and leaves Value null.
          using(MemoryStream tr = new MemoryStream())
          {
            using(StreamWriter tw = new StreamWriter(tr))
            {
              tw.Write(strBuffer);
              tw.Flush();
              tr.Seek(0, SeekOrigin.Begin);
              using(TextReader textReader = new StreamReader(tr))
              {
                try
                {
                  XmlSerializer xmlSerializer = new XmlSerializer(type);
                  Value = xmlSerializer.Deserialize(textReader);
                }
                catch(Exception ex)
                {
                  Log.Error("FolderSettingsSqLite:GetFolderSetting: {0}", ex.Message);
                }
              }
            }
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("GetFolderSetting: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }
    }

    /// <summary>
    /// Case-insensitive lookup in tblPathList. Returns null when the path is absent or the list is
    /// not loaded, because that exception is caught. The path is not trimmed of a trailing slash
    /// here.
    /// </summary>
    public static tblPath GetTblPath(string pPath)
    {
      tblPath pathItem = null;

      Log.Debug("GetTblPath: start pPath: {0}", pPath);

      if (pPath == "root" || pPath == "Files:root")
      {
        pPath = "root";
      }

      try
      {
        pathItem = tblPathList.Find(d => d.strPath.ToUpper() == pPath.ToUpper());
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("GetTblPath: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return pathItem;
    }

    /// <summary>
    /// Appends to strPathList each cached path that has a setting named strKey (trimmed,
    /// case-insensitive) and whose text contains pPath. Contains is case-sensitive and a substring
    /// match, so "C:\Music" also matches "C:\Music2". Entries already in strPathList are kept.
    /// </summary>
    public static void GetPath(string pPath, ref ArrayList strPathList, string strKey)
    {
      List<tblPath> tblPathItems = new List<tblPath>();

      Log.Debug("GetPath: start GetPath: {0} - strKey: {1}", pPath, strKey);

      if (pPath == "root" || pPath == "Files:root")
      {
        pPath = "root";
      }

      try
      {
        // A null strKey throws here, and the catch below logs it, leaving strPathList unchanged.
        string strKeyFiltered = strKey.Trim();
        foreach (tblPath strPathItem in tblPathList.Where(p =>
            tblSettingList.Any(s => s.idPath == p.idPath && s.tagName.ToUpper() == strKeyFiltered.ToUpper()) && p.strPath.Contains(pPath)).ToList())
        {
          strPathList.Add(strPathItem.strPath);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("GetPath: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }
    }

    /// <summary>
    /// Returns a new list holding the same row objects. Callers such as ClearDownFolderDB can
    /// therefore delete from tblPathList while iterating it. Returns null on failure.
    /// </summary>
    public static List<tblPath> GetTblPaths()
    {
      List<tblPath> retList = null;

      Log.Debug("GetTblPaths: start");

      try
      {
        retList = tblPathList.Select(p => p).ToList();
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retList = null;
        Log.Error("GetTblPaths: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }
      return retList;
    }

    /// <summary>
    /// Case-insensitive lookup of one setting by path id and tag. Returns null when it is absent or
    /// the list is not loaded.
    /// </summary>
    public static tblSetting GetTblSetting(long pPathId, string pTagName)
    {
      tblSetting settingItem = null;

      Log.Debug("GetTblPath: start pPathId: {0} - pTagName: {1}", pPathId, pTagName);
      
      try
      {
        settingItem = tblSettingList.Find(d => d.idPath == pPathId && d.tagName.ToUpper() == pTagName.ToUpper());
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("GetTblPath: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      return settingItem;
    }

    /// <summary>
    /// Works like GetFolderSetting without the parent or root fallback. When the path has no
    /// setting with Key and no settings at all, the path row found or just created is deleted
    /// again, so probing a folder leaves no empty row. A null strPath is not mapped to "root" here.
    /// </summary>
    public static void GetViewSetting(string strPath, string Key, Type type, out object Value)
    {
      Value = null;
      List<tblSetting> tblSettingItems = new List<tblSetting>();
      tblPath pathItem = null;

      Log.Debug("GetViewSetting: start pPath: {0} - Key: {1}", strPath, Key);

      if (strPath == "root" || strPath == "Files:root")
      {
        strPath = "root";
      }

      string PathFiltered = strPath = Util.Utils.RemoveTrailingSlash(strPath);
      string KeyFiltered = Key;

      if (HasTblPath(strPath))
      {
        pathItem = GetTblPath(strPath);
      }
      else
      {
        pathItem = new tblPath();
        pathItem.strPath = strPath;

        pathItem = SetTblPath(pathItem);
      }

      try
      {
        tblSettingItems = tblSettingList.Where(p => p.idPath == pathItem.idPath && p.tagName.ToUpper() == KeyFiltered.ToUpper()).ToList();
        if (tblSettingItems.Count == 0)
        {
          // Only an empty path row is removed; rows holding other tags stay.
          if (!tblSettingList.Exists(p => p.idPath == pathItem.idPath))
          {
            DeleteTblPath(strPath);
          }
          return;
        }
        // Same XML read-back as in GetFolderSetting; the first matching row wins, and a failed
        // deserialization leaves Value null.
        string strBuffer = tblSettingItems.First().tagValue;
        Log.Debug("GetViewSetting: {0} found.", PathFiltered);
        using (MemoryStream tr = new MemoryStream())
        {
          using (StreamWriter tw = new StreamWriter(tr))
          {
            tw.Write(strBuffer);
            tw.Flush();
            tr.Seek(0, SeekOrigin.Begin);
            using (TextReader textReader = new StreamReader(tr))
            {
              try
              {
                XmlSerializer xmlSerializer = new XmlSerializer(type);
                Value = xmlSerializer.Deserialize(textReader);
              }
              catch (Exception ex)
              {
                Log.Error("GetViewSetting: {0}", ex.Message);
              }
            }
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("GetViewSetting: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }
    }

    /// <summary>
    /// Case-insensitive existence test on tblPathList. It returns false both when the path is
    /// absent and when the list is null.
    /// </summary>
    public static bool HasTblPath(string pPath)
    {
      bool isFound = false;
      tblPath foundRow = new tblPath();

      Log.Debug("HasTblPath: start pPath: {0}", pPath);

      try
      {
        if (tblPathList.Find(d => d.strPath.ToUpper() == pPath.ToUpper()) != null)
        {
          isFound = true;
        }
        else
        {
          isFound = false;
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        isFound = false;
        Log.Error("HasTblPath: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      Log.Debug("HasTblPath: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Existence test on path id plus case-insensitive tag, with the same false result when the
    /// list is not loaded.
    /// </summary>
    public static bool HasTblSetting(long pPathId, string pTagName)
    {
      bool isFound = false;

      Log.Debug("HasTblSetting: start pPathId: {0} - pTagName: {1}", pPathId, pTagName);

      try
      {
        if (tblSettingList.Find(d => d.idPath == pPathId && d.tagName.ToUpper() == pTagName.ToUpper()) != null)
        {
          isFound = true;
        }
        else
        {
          isFound = false;
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        isFound = false;
        Log.Error("HasTblSetting: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
      }

      Log.Debug("HasTblSetting: return isFound: {0}", isFound);
      return isFound;
    }

    /// <summary>
    /// Removes the settings with Key for the path. With withPath it also removes the path row and
    /// every remaining setting of it. Returns true when the path is unknown and false only when an
    /// exception was caught.
    /// </summary>
    public static bool DeleteFolderSetting(string strPath, string Key, bool withPath)
    {
      bool retValue = true;

      List<tblSetting> tblSettingItems = new List<tblSetting>();
      List<tblPath> tblPathItems = new List<tblPath>();
      tblPath pathItem = null;

      Log.Debug("AddFolderSetting: start pPath: {0} - Key: {1}", strPath, Key);

      if (string.IsNullOrEmpty(strPath) || strPath == "root" || strPath == "Files:root")
      {
        strPath = "root";
      }

      strPath = Util.Utils.RemoveTrailingSlash(strPath);
      if (HasTblPath(strPath))
      {
        pathItem = GetTblPath(strPath);
      }

      try
      {
        if (pathItem != null)
        {
          foreach (tblSetting tblSettingItem in tblSettingList.Where(p => p.idPath == pathItem.idPath && p.tagName.ToUpper() == Key.ToUpper()).ToList())
          {
            // DeleteTblSetting compares tag names case-sensitively, so the stored tagName is
            // passed instead of Key.
            DeleteTblSetting(tblSettingItem.idPath, tblSettingItem.tagName);
          }
          if (withPath)
          {
            // DeleteTblPath(string) matches strPath exactly, so the stored path text is passed
            // rather than the normalized input.
            foreach (tblPath tblPathItem in tblPathList.Where(p => p.idPath == pathItem.idPath).ToList())
            {
              DeleteTblPath(tblPathItem.strPath);
            }
          }
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retValue = false;
        Log.Error("DeleteFolderSetting: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return retValue;
    }
    
    /// <summary>
    /// Deletes all settings of the path first through DeleteTblSettings, then removes the path row.
    /// Setting deletes are therefore queued before the path delete.
    /// </summary>
    public static void DeleteTblPath(long pTblPathId)
    {
      tblPath itemToDelete;
      int index = -1;

      Log.Debug("DeleteTblPath: start pTblPathId: {0}", pTblPathId);

      try
      {
        itemToDelete = tblPathList.Find(d => d.idPath == pTblPathId);
        if (itemToDelete != null)
        {
          DeleteTblSettings(pTblPathId);
          if (tblPathList.Contains(itemToDelete))
          {
            // Locates the row by id, not by reference, before removing it from the cached list.
            index = tblPathList.FindIndex(d => d.idPath == itemToDelete.idPath);
            tblPathList.RemoveAt(index);
          }
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FolderDatabase, (int)Entity.TblPath, (int)Transaction.Delete, itemToDelete));
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("DeleteTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Matches strPath exactly and case-sensitively, unlike the lookups above. Each setting of the
    /// path is removed and queued with the path text, then the path delete is queued with a null
    /// path argument.
    /// </summary>
    public static void DeleteTblPath(string pTblPath)
    {
      tblPath itemToDelete;
      int index = -1;

      Log.Debug("DeleteTblPath: start pTblPath: {0}", pTblPath);

      try
      {
        itemToDelete = tblPathList.Find(d => d.strPath == pTblPath);
        if (itemToDelete != null)
        {
          // FindAll returns a separate list, so removing from tblSettingList inside this loop does
          // not disturb the iteration.
          foreach (tblSetting tblSettingItem in tblSettingList.FindAll(d => d.idPath == itemToDelete.idPath))
          {
            if (tblSettingList.Contains(tblSettingItem))
            {
              index = tblSettingList.FindIndex(d => d.idSetting == tblSettingItem.idSetting);
              tblSettingList.RemoveAt(index);
              DataManager.EnQueueData(new TypeQueue(pTblPath, (int)ClientDatabase.FolderDatabase, (int)Entity.TblSetting, (int)Transaction.Delete, tblSettingItem));
            }
          }
          if (tblPathList.Contains(itemToDelete))
          {
            index = tblPathList.FindIndex(d => d.idPath == itemToDelete.idPath);
            tblPathList.RemoveAt(index);
          }
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FolderDatabase, (int)Entity.TblPath, (int)Transaction.Delete, itemToDelete));
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("DeleteTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Removes one setting whose tag matches exactly, including case. The path row may be missing,
    /// as with orphaned settings, so the queue entry then carries a null path.
    /// </summary>
    public static void DeleteTblSetting(long pPathId, string pTagName)
    {
      tblSetting itemToDelete;
      int index = -1;

      Log.Debug("DeleteTblPath: start pPathId: {0} - pTagName: {1}", pPathId, pTagName);

      try
      {
        tblPath tblPathItem = tblPathList.Find(d => d.idPath == pPathId);
        itemToDelete = tblSettingList.Find(d => d.idPath == pPathId && d.tagName == pTagName);
        if (itemToDelete != null)
        {
          if (tblSettingList.Contains(itemToDelete))
          {
            index = tblSettingList.FindIndex(d => d.idSetting == itemToDelete.idSetting);
            tblSettingList.RemoveAt(index);
          }
          DataManager.EnQueueData(new TypeQueue(tblPathItem?.strPath, (int)ClientDatabase.FolderDatabase, (int)Entity.TblSetting, (int)Transaction.Delete, itemToDelete));
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("DeleteTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Removes every setting of the given path id. Only DeleteTblPath(long) calls it, after finding
    /// the path, so tblPathItem is present there when the queue entry reads its strPath.
    /// </summary>
    public static void DeleteTblSettings(long pPathId)
    {
      int index = -1;

      Log.Debug("DeleteTblPath: start pPathId: {0}", pPathId);

      try
      {
        tblPath tblPathItem = tblPathList.Find(d => d.idPath == pPathId);
        foreach (tblSetting tblSettingItem in tblSettingList.FindAll(d => d.idPath == pPathId))
        {
          if (tblSettingList.Contains(tblSettingItem))
          {
            index = tblSettingList.FindIndex(d => d.idSetting == tblSettingItem.idSetting);
            tblSettingList.RemoveAt(index);
          }
          DataManager.EnQueueData(new TypeQueue(tblPathItem.strPath, (int)ClientDatabase.FolderDatabase, (int)Entity.TblSetting, (int)Transaction.Delete, tblSettingItem));
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        Log.Error("DeleteTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
    }

    /// <summary>
    /// Deletes settings whose idPath matches no cached path; such orphans can exist because the
    /// schema has no foreign key. ToList takes a snapshot, so DeleteTblSetting can remove items
    /// during the loop.
    /// </summary>
    public static bool PurgeOrphanedFolderData()
    {
      bool returnValue = true;
      List<tblSetting> tblSettingItems = new List<tblSetting>();

      Log.Debug("PurgeOrphanedFolderData: start");

      try
      {
        foreach (tblSetting itemToDelete in tblSettingList.Where(p => !tblPathList.Any(s => s.idPath == p.idPath)).ToList())
        {
          DeleteTblSetting(itemToDelete.idPath, itemToDelete.tagName);
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        returnValue = false;
        Log.Error("PurgeOrphanedFolderData: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return returnValue;
    }

    /// <summary>
    /// Find-or-add by case-insensitive path. It returns the stored row, not pItem, and may rewrite
    /// pItem.strPath to "root". Only a new row is queued, as an Add.
    /// </summary>
    public static tblPath SetTblPath(tblPath pItem)
    {
      tblPath retItem = null;

      Log.Debug("SetTblPath: start pItem.strPath: {0}", pItem.strPath);

      if (string.IsNullOrEmpty(pItem.strPath) || pItem.strPath == "root" || pItem.strPath == "Files:root")
      {
        pItem.strPath = "root";
      }
      try
      {
        retItem = tblPathList.Find(d => d.strPath.ToUpper() == pItem.strPath.ToUpper());
        if (retItem == null)
        {
          retItem = new tblPath();
          // A new id is the current maximum plus one: ids 1, 2 and 7 give 8, and an empty list
          // gives 1.
          retItem.idPath = tblPathList.Any() ? tblPathList.Max(q => q.idPath) : 0;
          retItem.idPath = retItem.idPath + 1;
          retItem.strPath = pItem.strPath;
          tblPathList.Add(retItem);
          DataManager.EnQueueData(new TypeQueue(null, (int)ClientDatabase.FolderDatabase, (int)Entity.TblPath, (int)Transaction.Add, retItem));
        }
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retItem = null;
        Log.Error("SetTblPath: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return retItem;
    }

    /// <summary>
    /// Upsert keyed by path id and case-insensitive tag. A new row gets idSetting = max + 1, an
    /// existing one keeps its id and stored tag case. The idPath must exist in tblPathList, because
    /// the queue entry reads its strPath.
    /// </summary>
    public static tblSetting SetTblSetting(tblSetting pItem)
    {
      int index = -1;

      tblSetting retItem = null;
      int typeActionFolder = -1;

      Log.Debug("tblSetting: start pItem.idPath: {0} - pItem.tagName: {1}", pItem.idPath, pItem.tagName);

      try
      {
        tblPath tblPathItem = tblPathList.Find(d => d.idPath == pItem.idPath);
        retItem = tblSettingList.Find(d => d.idPath == pItem.idPath && d.tagName.ToUpper() == pItem.tagName.ToUpper());
        if (retItem == null)
        {
          retItem = new tblSetting();
          retItem.idSetting = tblSettingList.Any() ? tblSettingList.Max(q => q.idSetting) : 0;
          retItem.idSetting = retItem.idSetting + 1;
          retItem.idPath = pItem.idPath;
          retItem.tagName = pItem.tagName;
          typeActionFolder = (int)Transaction.Add;
        }
        else
        {
          typeActionFolder = (int)Transaction.Update;
        }
        retItem.tagValue = pItem.tagValue;

        if (typeActionFolder == (int)Transaction.Add)
        {
          tblSettingList.Add(retItem);
        }
        else
        {
          index = tblSettingList.FindIndex(d => d.idSetting == retItem.idSetting);
          // retItem is already the list element, so this writes the same object back at its index.
          tblSettingList[index] = retItem;
        }
        DataManager.EnQueueData(new TypeQueue(tblPathItem.strPath, (int)ClientDatabase.FolderDatabase, (int)Entity.TblSetting, typeActionFolder, retItem));
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        retItem = null;
        Log.Error("tblSetting: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }

      return retItem;
    }

    /// <summary>
    /// Must run before any other lookup. False gives two empty lists, and true loads both tables. A
    /// failed load leaves the affected list null.
    /// </summary>
    public static void InitializeData(bool pIsLoad)
    {
      Log.Debug("FolderDatabase: InitializeData: start");

      tblPathList = new List<tblPath>();
      tblSettingList = new List<tblSetting>();

      if (pIsLoad)
      {
        tblPathList = GetTblPathList();
        tblSettingList = GetTblSettingList();
      }
    }

    /// <summary>
    /// Metodo para construir la BBDD
    /// </summary>
    /// <param name="pDatabaseName">Ruta de la database a crear</param>
    public static bool BuildDatabase(string pDatabaseName)
    {
      bool folderDatabaseExists = true;

      // An empty argument falls back to the configured path. _databaseName is overwritten in both
      // cases.
      if (String.IsNullOrEmpty(pDatabaseName)) _databaseName = GetDatabaseName();
      else _databaseName = pDatabaseName;

      FileInfo fInfo = new FileInfo(_databaseName);

      Log.Debug("FolderDatabase: BuildDatabase: _databaseName: {0}", _databaseName);

      try
      {
        // Only a missing file is created and checked. For an existing file this returns true and
        // leaves _dbHealth at its previous value, which is false unless set by an earlier build.
        if (!fInfo.Exists)
        {
          // Opening the client creates the SQLite file, which the table and index calls below then
          // fill.
          using (m_db = new SQLiteClient(_databaseName))
          {
            // Prevents damaged databases.
            _dbHealth = DatabaseUtility.IntegrityCheck(m_db);
            // A failed integrity check only turns the result false; the tables and indexes are
            // still created.
            if (!_dbHealth)
            {
              folderDatabaseExists = false;
            }

            DatabaseUtility.SetPragmas(m_db);

            // tblSetting rows point to tblPath through idPath. No foreign key is declared, which
            // is why orphans can occur.
            DatabaseUtility.AddTable(m_db, "tblPath",
                                     "CREATE TABLE tblPath ( idPath integer primary key, strPath text)");
            DatabaseUtility.AddTable(m_db, "tblSetting",
                                     "CREATE TABLE tblSetting ( idSetting integer primary key, idPath integer , tagName text, tagValue text)");
            // These indexes cover the lookups by path text, by path id, and by path id plus tag
            // name.
            DatabaseUtility.AddIndex(m_db, "idx_tblPath_strPath", "CREATE INDEX idx_tblPath_strPath ON tblPath (strPath ASC)");
            DatabaseUtility.AddIndex(m_db, "idx_tblPath_idPath_strPath", "CREATE INDEX idx_tblPath_idPath_strPath ON tblPath (idPath ASC, strPath ASC)");

            DatabaseUtility.AddIndex(m_db, "idx_tblSetting_idPath", "CREATE INDEX idx_tblSetting_idPath ON tblSetting (idPath ASC)");
            DatabaseUtility.AddIndex(m_db, "idx_tblSetting_tagName", "CREATE INDEX idx_tblSetting_tagName ON tblSetting (tagName ASC)");
            DatabaseUtility.AddIndex(m_db, "idx_tblSetting_idPath_tagName", "CREATE INDEX idx_tblSetting_idPath_tagName ON tblSetting (idPath ASC, tagName ASC)");
          }
          m_db.Close();
        }
      }
      catch (Exception ex)
      {
        folderDatabaseExists = false;
        Log.Error(ex);
      }
      Log.Debug("BuildDatabase: end");
      return folderDatabaseExists;
    }

    #region Tasks

    /// <summary>
    /// Purges orphaned settings, then deletes each non-root path whose folder is missing or cannot
    /// be checked, and finally vacuums the database. It iterates a snapshot from GetTblPaths, so
    /// deletions do not disturb the loop. An unreachable network folder counts as missing, and its
    /// settings are removed too.
    /// </summary>
    public static bool ClearDownFolderDB()
    {
      bool returnValue = true;
      bool directoryExists = false;
      List<tblPath> tblPathItems = new List<tblPath>();
      List<tblSetting> tblSettingItems = new List<tblSetting>();

      Log.Debug("FolderDatabase: ClearDownFolderDB: start");

      try
      {
        PurgeOrphanedFolderData();

        tblPathItems = GetTblPaths();
        if (tblPathItems != null && tblPathItems.Count > 0)
        {
          foreach (tblPath searchPath in tblPathItems)
          {
            if (searchPath.strPath != "root")
            {
              try
              {
                // DirectoryInfo throws on malformed path text; the catch treats that path as
                // missing as well.
                DirectoryInfo directServerInfo = new DirectoryInfo(searchPath.strPath);
                if (!directServerInfo.Exists)
                {
                  directoryExists = false;
                }
                else
                {
                  directoryExists = true;
                }
              }
              catch
              {
                directoryExists = false;
              }
              if (!directoryExists)
              {
                DeleteTblPath(searchPath.strPath);
              }
            }
          }
        }
        // Compacts the database once, after all deletions have been queued.
        DatabaseMethods.VacuumDatabase((int)ClientDatabase.FolderDatabase);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        returnValue = false;
        Log.Error("FolderDatabase: ClearDownFolderDB: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      finally
      {
        tblPathItems = null;
      }
      return returnValue;
    }

    #endregion

    #endregion
  }
}
