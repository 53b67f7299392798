/*
 * Provides an Entity Framework context over the SQLite fanart file, plus static helpers that
 * prepare the file, read its tables, and search cached copies of those tables. BuildDatabase runs
 * first: it resolves the file path from configuration and publishes it through StorageHelper.
 * ConnectFanart relies on that path. Each Get…List method opens a short-lived context through
 * ConnectFanart, reads one whole table and disposes the context. The single-item lookups
 * (GetBlacklist, GetCategory, GetDimension, GetImage, GetImages, GetMedia) never touch the
 * database; they search the static lists such as blacklistList and imageList, so callers must
 * assign those lists first. Every method logs its errors and returns null instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.IO;
using System.Threading;

using MediaPortal.Database;
using MediaPortal.GUI.Library;
using MediaPortal.Configuration;

using MediaPortal.Util;

using SQLite.NET;

namespace MediaPortal.Fanart.Database
{
    [DbConfigurationType(typeof(SQLiteDatabaseConfiguration))]
    public partial class FanartDatabase : DbContext, IDisposable
    {
        #region variabelen

        /// <summary>
        /// Static context reference that is read and written only through PropFanartDatabase and
        /// cleared by DisconnectFanart; ConnectFanart never stores its new contexts here.
        /// </summary>
        private static FanartDatabase fanartDatabase;
        /// <summary>
        /// Set by BuildDatabase to the disk path of the database file (backslash form) and exposed
        /// through DatabaseName.
        /// </summary>
        private static string _databaseName;
        private static bool _dbHealth;
        /// <summary>
        /// Records whether the database file already existed when BuildDatabase last checked,
        /// before any creation step ran.
        /// </summary>
        private static bool _existsFanart;
        private static string _pathFanart;

        public static SQLiteClient m_db;

        #endregion variabelen

        #region constructors
        /// <summary>
        /// Reads the named connection string "FanartDatabase" from configuration; ConnectFanart
        /// replaces that connection string right after construction.
        /// </summary>
        public FanartDatabase()
            : base("name=FanartDatabase")
        {
        }
        #endregion

        #region properties

        /// <summary>
        /// One set per table; table and column mapping comes from the entity classes, because
        /// OnModelCreating below adds no configuration.
        /// </summary>
        public virtual DbSet<blacklist> blacklists { get; set; }
        public virtual DbSet<category> categories { get; set; }
        public virtual DbSet<dimension> dimensions { get; set; }
        public virtual DbSet<image> images { get; set; }
        public virtual DbSet<media> medias { get; set; }
        public virtual DbSet<moviecollectionfanart> moviecollectionfanarts { get; set; }
        public virtual DbSet<param> parameters { get; set; }
        public virtual DbSet<provider> providers { get; set; }
        public virtual DbSet<ratio> ratios { get; set; }
        public virtual DbSet<recordlabel> recordlabels { get; set; }
        public virtual DbSet<recordlabelalbum> recordlabelalbums { get; set; }

        #endregion

        #region methodes

        /// <summary>
        /// Adds no fluent mapping, so EF conventions and any attributes on the entity classes alone
        /// define the model.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
        }

        #region lists
        /// <summary>
        /// Returns list of blacklist
        /// </summary>
        /// <returns></returns>
        public static List<blacklist> GetBlacklistList()
        {
            // Starts with an empty list, so an empty table yields an empty list while any failure
            // yields null; callers must tell these apart.
            List<blacklist> results = new List<blacklist>();

            // A ThreadAbortException is swallowed without logging, but the runtime raises it again
            // at the end of the catch block, so the method does not return normally in that case.
            try
            {
                // Each call gets its own context, and the using block disposes it. The returned
                // entities are therefore no longer tracked, and edits to them are not saved
                // through this context.
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    // ToList must run inside the using block: it executes the query while the
                    // connection is still open, and Select(p => p) is only an identity projection.
                    results = fanartDatabase.blacklists.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Null signals failure to the caller, unlike the empty list returned for an empty
                // table.
                results = null;
                Log.Error("GetBlacklistList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of categories
        /// </summary>
        /// <returns></returns>
        public static List<category> GetCategoryList()
        {
            // Same pattern as GetBlacklistList: empty list for an empty table, null on failure,
            // fresh disposed context per call.
            List<category> results = new List<category>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.categories.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetCategoryList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of dimensions
        /// </summary>
        /// <returns></returns>
        public static List<dimension> GetDimensionList()
        {
            // Reads all dimension rows with the same open-read-dispose pattern; the result is
            // typically what callers assign to dimensionList for GetDimension.
            List<dimension> results = new List<dimension>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.dimensions.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetDimensionList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of images
        /// </summary>
        /// <returns></returns>
        public static List<image> GetImageList()
        {
            // Loads every image row. This is the full table, whereas GetImages returns a copy of
            // the cached imageList without touching the database.
            List<image> results = new List<image>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.images.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetImageList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of media
        /// </summary>
        /// <returns></returns>
        public static List<media> GetMediaList()
        {
            // Loads every media row through a short-lived context; returns null on failure.
            List<media> results = new List<media>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.medias.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetImageList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of movie collection fanarts and trailers
        /// </summary>
        /// <returns></returns>
        public static List<moviecollectionfanart> GetMovieCollectionFanartList()
        {
            // Loads every movie collection row through a short-lived context; returns null on
            // failure.
            List<moviecollectionfanart> results = new List<moviecollectionfanart>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.moviecollectionfanarts.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetMovieCollectionFanartList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of param
        /// </summary>
        /// <returns></returns>
        public static List<param> GetParamList()
        {
            // Loads every parameter row from the table mapped by the parameters set.
            List<param> results = new List<param>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.parameters.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetParamList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of providers
        /// </summary>
        /// <returns></returns>
        public static List<provider> GetProviderList()
        {
            // Loads all provider rows; GetMedia(string, string) joins against the cached
            // providerList, so that list needs these rows.
            List<provider> results = new List<provider>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.providers.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetProviderList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of ratios
        /// </summary>
        /// <returns></returns>
        public static List<ratio> GetRatioList()
        {
            // Loads all ratio rows through a short-lived context; returns null on failure.
            List<ratio> results = new List<ratio>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.ratios.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetRatioList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of recordlabel
        /// </summary>
        /// <returns></returns>
        public static List<recordlabel> GetRecordLabelList()
        {
            // Loads all record label rows through a short-lived context; returns null on failure.
            List<recordlabel> results = new List<recordlabel>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.recordlabels.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetRecordLabelList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }

        /// <summary>
        /// Returns list of recordlabelalbum
        /// </summary>
        /// <returns></returns>
        public static List<recordlabelalbum> GetRecordLabelAlbumList()
        {
            // Loads all record label album rows through a short-lived context; returns null on
            // failure.
            List<recordlabelalbum> results = new List<recordlabelalbum>();

            try
            {
                using (FanartDatabase fanartDatabase = ConnectFanart())
                {
                    results = fanartDatabase.recordlabelalbums.Select(p => p).ToList();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetRecordLabelAlbumList: error: {0} - inner: {1}", ex.Message, ex.InnerException);
            }

            return results;
        }
        #endregion

        #endregion

        #region database handler

        /// <summary>
        /// Drops the static reference, then forces a collection and waits for finalizers so objects
        /// reachable only through it can be finalized. The return value is therefore always null,
        /// whether or not a reference was held.
        /// </summary>
        public static FanartDatabase DisconnectFanart()
        {
            if (fanartDatabase != null)
            {
                fanartDatabase = null;
                GC.Collect();
                GC.WaitForPendingFinalizers();
            }

            return fanartDatabase;
        }

        /// <summary>
        /// Builds a new context on every call, and the caller owns it and must dispose it.
        /// BuildDatabase must have run first, because the data source comes from
        /// StorageHelper.FanartDatabase.
        /// </summary>
        public static FanartDatabase ConnectFanart()
        {
            FanartDatabase _context = new FanartDatabase();
            // Uses the forward-slash path. The SQLite options turn off the rollback journal and
            // disk syncing, enable connection pooling, and set a 10000-page cache with 4096-byte
            // pages.
            _context.Database.Connection.ConnectionString = string.Format("data source={0};Count Changes=off;Journal Mode=off;Pooling=true;Cache Size=10000;Page Size=4096;Synchronous=off", StorageHelper.FanartDatabase);
            // Allows each command up to 900 seconds (15 minutes) before it times out.
            _context.Database.CommandTimeout = 900;

            return _context;
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// A static method cannot implement IDisposable; the instance Dispose inherited from
        /// DbContext is what the using blocks call, and this method does nothing.
        /// </summary>
        public static void Dispose()
        {
        }

        #endregion

        #region properties

        /// <summary>
        /// Empty until BuildDatabase has run; afterwards it holds the disk path of the database
        /// file.
        /// </summary>
        public static string DatabaseName
        {
            get { return _databaseName; }
        }

        public static bool DbHealth
        {
            get { return _dbHealth; }
        }

        /// <summary>
        /// True only if the file already existed before BuildDatabase ran, so it stays false right
        /// after a fresh build.
        /// </summary>
        public static bool ExistsFanart
        {
            get { return _existsFanart; }
        }

        public static string PathFanart
        {
            get { return _pathFanart; }
        }

        /// <summary>
        /// Direct access to the same static reference that DisconnectFanart clears.
        /// </summary>
        public static FanartDatabase PropFanartDatabase
        {
            get { return fanartDatabase; }
            set { fanartDatabase = value; }
        }

        /// <summary>
        /// Cached table copies searched by the lookup methods. They stay null until a caller
        /// assigns them, for example from the matching Get…List result. A lookup on a null list
        /// throws inside its try block and returns null after logging.
        /// </summary>
        public static List<blacklist> blacklistList { get; set; }
        public static List<category> categoryList { get; set; }
        public static List<dimension> dimensionList { get; set; }
        public static List<image> imageList { get; set; }
        public static List<media> mediaList { get; set; }
        public static List<moviecollectionfanart> movieCollectionFanartList { get; set; }
        public static List<param> paramList { get; set; }
        public static List<provider> providerList { get; set; }
        public static List<ratio> ratioList { get; set; }
        public static List<recordlabel> recordLabelList { get; set; }
        public static List<recordlabelalbum> recordLabelAlbumList { get; set; }

        #endregion properties

        #region database build methodes

        /// <summary>
        /// Prepares the database file and reports success. It returns false only when an exception
        /// escapes the inner steps, or when the path-taking BuildDatabase overload returns false.
        /// </summary>
        public static bool BuildDatabase()
        {
            bool result = true;
            bool isRemoteDatabase = false;
            FileInfo fileInfoTemp = null;
            string targetDb = null;

            Log.Debug("FanartDatabase: BuildDatabase: start");
            try
            {
                // Keeps two forms of the path: the backslash form for file-system work and a
                // forward-slash form for the SQLite connection string.
                StorageHelper.FanartDatabaseDisk = FanartDatabase.GetDatabaseName();
                StorageHelper.FanartDatabase = StorageHelper.FanartDatabaseDisk.Replace("\\", "/");
                targetDb = StorageHelper.FanartDatabaseDisk;

                FanartDatabase._databaseName = targetDb;
                Log.Debug("FanartDatabase: BuildDatabase: _databaseName: {0}", targetDb);
                // Falls die Datenbankdatei noch nicht existiert, erstellen wir sie einmal.
                FileInfo fileInfo = new FileInfo(StorageHelper.FanartDatabaseDisk);

                DirectoryInfo directoryInfo = new DirectoryInfo(fileInfo.DirectoryName);

                // The existence flag is taken before anything is created, so it describes the
                // state found on disk.
                if (!fileInfo.Exists)
                {
                    FanartDatabase._existsFanart = false;
                }
                else
                {
                    FanartDatabase._existsFanart = true;
                }

                string directoryName = fileInfo.DirectoryName;

                // A failure to create the directory is only logged. The method continues, and a
                // later step will fail and be caught by the outer handler if the directory is
                // truly missing.
                try
                {
                    if (!directoryInfo.Exists)
                    {
                        directoryInfo.Create();
                    }
                }
                catch (Exception ex1)
                {
                    Log.Error("FanartDatabase: BuildDatabase: Open: {0}", ex1.Message);
                }

                // Schema building happens only for a missing file. An existing file is left
                // untouched, and result stays true.
                if (!fileInfo.Exists)
                {
                    // A path containing a doubled backslash, as in a UNC share such as
                    // \\server\share\FanartHandler.db3, is treated as remote. The file is then
                    // built locally first and moved to the share afterwards.
                    if (StorageHelper.FanartDatabaseDisk.Contains(@"\\"))
                    {
                        isRemoteDatabase = true;

                        // The temporary file sits in the application base directory. Since that
                        // path normally ends with a separator, the file is simply named "db3"
                        // there.
                        targetDb = AppDomain.CurrentDomain.BaseDirectory + "db3";

                        fileInfoTemp = new FileInfo(targetDb);

                        // Any leftover temporary file is deleted so the build starts from a fresh
                        // file and the later move finds no stale copy.
                        if (fileInfoTemp.Exists)
                        {
                            fileInfoTemp.Delete();
                        }
                    }
                    else
                    {
                        isRemoteDatabase = false;
                        targetDb = StorageHelper.FanartDatabaseDisk;
                    }

                    Log.Debug("FanartDatabase: BuildDatabase: databaseName: {0} - isRemoteDatabase: {1}", targetDb, isRemoteDatabase);

                    Log.Info("Open FanartDatabase");
                    // Hands the chosen target, either the temporary local file or the final local
                    // path, to the overload that takes a path.
                    result = BuildDatabase(targetDb);
                    Thread.Sleep(TimeSpan.FromMilliseconds(250));

                    // The move runs whatever the build returned, and only in the remote case;
                    // local builds already wrote to the final path.
                    if (isRemoteDatabase)
                    {
                        if (fileInfoTemp != null)
                        {
                            // FileInfo.MoveTo throws if the destination already exists. The outer
                            // catch then turns that into a false result.
                            fileInfoTemp.MoveTo(StorageHelper.FanartDatabaseDisk);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any unexpected exception marks the whole build as failed; partial results such
                // as a created directory or temporary file are left in place.
                result = false;
                Log.Error(ex);
            }

            Log.Debug("BuildDatabase: end");
            return result;
        }

        #endregion database build methodes

        #region database methodes

        /// <summary>
        /// Resolves FanartHandler.db3 inside the configured database directory; BuildDatabase
        /// derives both path forms from this.
        /// </summary>
        public static string GetDatabaseName()
        {
            return Config.GetFile(Config.Dir.Database, "FanartHandler.db3");
        }

        /// <summary>
        /// get blacklist
        /// </summary>
        /// <param name="pURL"></param>
        /// <returns></returns>

        public static blacklist GetBlacklist(string pURL)
        {
            // Result stays null when nothing matches, when blacklistList is unassigned, or when
            // the search throws.
            blacklist result = null;

            Log.Debug("GetBlacklist: start pURL: {0}", pURL);

            try
            {
                result = blacklistList.Find(delegate(blacklist d)
                {
                    return d.strOnlineName.ToUpper() == pURL.ToUpper();
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetBlacklist: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get category
        /// </summary>
        /// <param name="pCategory"></param>
        /// <returns></returns>
        public static category GetCategory(string pCategory)
        {
            category result = null;

            Log.Debug("GetCategory: start pCategory: {0}", pCategory);

            try
            {
                // Matches the name at any level of the category tree. A subcategory sharing a
                // top-level name can therefore be returned if it comes first in categoryList; the
                // two-argument overload avoids this by checking the parent.
                result = categoryList.Find(delegate(category d)
                {
                    return d.strCategory.ToUpper() == pCategory.ToUpper();
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetCategory: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get category
        /// </summary>
        /// <param name="pCategory"></param>
        /// <param name="pSubCategory"></param>
        /// <returns></returns>
        public static category GetCategory(string pCategory, string pSubCategory)
        {
            category result = null;

            Log.Debug("GetCategory: start pCategory: {0} - pSubCategory: {1}", pCategory, pSubCategory);

            try
            {
                // A null, empty or literal "None" subcategory means a top-level lookup: only rows
                // without a parent category are considered.
                if (String.IsNullOrEmpty(pSubCategory) || pSubCategory == "None")
                {
                    result = categoryList.Find(delegate(category d)
                    {
                        return d.idParentCategory == null && d.strCategory.ToUpper() == pCategory.ToUpper();
                    });
                }
                else
                {
                    // Resolves the parent through the top-level branch of this same method. For
                    // ("Music", "Artist"), if top-level "Music" has idCategory 3, the result is
                    // the row named "Artist" whose idParentCategory is 3.
                    category parent = GetCategory(pCategory, null);
                    result = categoryList.Find(delegate(category d)
                    {
                        // When the parent is not found, the predicate is false for every row, so
                        // the result is null rather than some unrelated subcategory.
                        return parent != null && d.idParentCategory == parent.idCategory && d.strCategory.ToUpper() == pSubCategory.ToUpper();
                    });
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetCategory: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get dimension
        /// </summary>
        /// <param name="pDimensionId"></param>
        /// <returns></returns>
        public static dimension GetDimension(long pDimensionId)
        {
            dimension result = null;

            Log.Debug("GetDimension: start pDimensionId: {0}", pDimensionId);

            try
            {
                // Exact match on the dimension key; returns null if the id is absent or
                // dimensionList is unassigned.
                result = dimensionList.Find(delegate(dimension d)
                {
                    return d.idDimension == pDimensionId;
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetDimension: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get dimension
        /// </summary>
        /// <param name="pHeight"></param>
        /// <param name="pWidth"></param>
        /// <returns></returns>
        public static dimension GetDimension(int pHeight, int pWidth)
        {
            dimension result = null;

            Log.Debug("GetDimension: start pHeight: {0} - pWidth: {1}", pHeight, pWidth);

            try
            {
                // Both sides must match exactly, and the arguments come height first:
                // GetDimension(1080, 1920) finds a row with iHeight 1080 and iWidth 1920, not the
                // reverse.
                result = dimensionList.Find(delegate(dimension d)
                {
                    return d.iHeight == pHeight && d.iWidth == pWidth;
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetDimension: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get image
        /// </summary>
        /// <param name="pFilename"></param>
        /// <returns></returns>
        public static image GetImage(string pFilename)
        {
            image result = null;

            Log.Debug("GetImage: start pFilename: {0}", pFilename);

            try
            {
                // Case-insensitive filename match across all media; returns the first image in
                // imageList order.
                result = imageList.Find(delegate(image d)
                {
                    return d.strFilename.ToUpper() == pFilename.ToUpper();
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetImage: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get image
        /// </summary>
        /// <param name="pMediaId"></param>
        /// <param name="pFilename"></param>
        /// <returns></returns>
        public static image GetImage(long pMediaId, string pFilename)
        {
            image result = null;

            Log.Debug("GetImage: start pMediaId: {0} - pFilename: {1}", pMediaId, pFilename);

            try
            {
                // Narrows the filename match to one media row, so the same file name linked to
                // different media can be told apart.
                result = imageList.Find(delegate(image d)
                {
                    return d.idMedia == pMediaId && d.strFilename.ToUpper() == pFilename.ToUpper();
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetImage: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        public static List<image> GetImages()
        {
            List<image> results = new List<image>();

            try
            {
                // Returns a new list holding the same image objects, so adding to or removing from
                // the result leaves imageList unchanged, but edits to the images are shared.
                results = imageList.Select(p => p).ToList();
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                results = null;
                Log.Error("GetImages: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return results;
        }

        /// <summary>
        /// get images
        /// </summary>
        /// <param name="pMediaId"></param>
        /// <returns></returns>
        public static List<image> GetImages(long pMediaId)
        {
            List<image> result = null;

            Log.Debug("GetImages: start pMediaId: {0}", pMediaId);

            try
            {
                // FindAll returns an empty list when the media has no images, while null here
                // means imageList was unassigned or the search failed.
                result = imageList.FindAll(delegate(image d)
                {
                    return d.idMedia == pMediaId;
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetImages: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get media
        /// </summary>
        /// <param name="pCategory"></param>
        /// <param name="pSubCategory"></param>
        /// <returns></returns>
        public static List<TypeMediaImage> GetMedia(string pCategory, string pSubCategory)
        {
            List<TypeMediaImage> result = new List<TypeMediaImage>();

            TypeMediaImage _typeMediaImage = null;

            Log.Debug("GetMedia: start pCategory: {0} - pSubCategory: {1}", pCategory, pSubCategory);

            try
            {
                // The category comes from ProcessCategories. If that yields null, reading
                // category.idCategory throws while the query runs, and the method returns null.
                category category = ProcessCategories(pCategory, pSubCategory);

                // Inner joins drop media whose image, provider or category row is missing from the
                // cached lists. A media row with two images yields two entries sharing one
                // idMedia, so all four lists must be loaded.
                var list = (from p in mediaList join s in imageList on p.idMedia equals s.idMedia
                                                join pr in providerList on p.idProvider equals pr.idProvider
                                                join c in categoryList on p.idCategory equals c.idCategory
                              where (c.idCategory == category.idCategory)
                              select new
                              {
                                  idMedia = p.idMedia,
                                  idImage = s.idImage,
                                  idKey = p.idKey,
                                  providerName = pr.strProvider,
                                  categoryName = c.strCategory,
                                  strKey = p.strKey,
                                  strFilename = s.strFilename,
                                  strSourcePath = s.strSourcePath
                              }).ToList();

                // Each joined row becomes one TypeMediaImage, in the order the joins produced
                // them.
                foreach (var item in list)
                {
                    _typeMediaImage = new TypeMediaImage(item.idMedia, item.idImage, item.idKey, item.providerName, item.categoryName, item.strKey, item.strFilename, item.strSourcePath);

                    result.Add(_typeMediaImage);
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                // Failure returns null, whereas a category with no matching media returns an empty
                // list.
                result = null;
                Log.Error("GetMedia: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get media
        /// </summary>
        /// <param name="pMediaId"></param>
        /// <returns></returns>
        public static media GetMedia(long pMediaId)
        {
            media result = null;

            Log.Debug("GetMedia: start pMediaId: {0}", pMediaId);

            try
            {
                // Exact key lookup in mediaList; null when the id is absent or the list is
                // unassigned.
                result = mediaList.Find(delegate(media d)
                {
                    return d.idMedia == pMediaId;
                });
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// get media
        /// </summary>
        /// <param name="pFilename"></param>
        /// <returns></returns>
        public static media GetMedia(string pFilename)
        {
            List<media> results = null;

            media result = null;

            Log.Debug("GetMedia: start pFilename: {0}", pFilename);

            try
            {
                // Finds media through their images: a media row qualifies when any linked image
                // has the given filename, compared without regard to case.
                results = (from p in mediaList join s in imageList on p.idMedia equals s.idMedia
                            where s.strFilename.ToUpper() == pFilename.ToUpper()
                            select p).ToList();

                // Several images or media can match; only the first row of the join is returned,
                // and no match leaves the result null.
                if (results.Count > 0)
                {
                    result = results.First();
                }
            }
            catch (ThreadAbortException)
            {
            }
            catch (Exception ex)
            {
                result = null;
                Log.Error("GetMedia: exception err:{0} stack:{1}", ex.Message, ex.StackTrace);
            }

            return result;
        }

        #endregion database methodes
    }
}
