/*
 * Defines the Entity Framework context for the picture database, with one DbSet per entity class
 * in Entities.cs, plus static routines that create and maintain its SQLite file. The context reads
 * its connection from the configuration entry named PictureDatabase and its provider setup from
 * SQLiteDatabaseConfiguration. InitializeData triggers BuildDatabase when asked, and BuildDatabase
 * records the file path in StorageHelper and hands DatabaseUtility the CREATE TABLE statements.
 * ClearDownPictureDB vacuums the file.
 */
#region Usings

using System;
using System.Data.Entity;
using System.Threading;

using MediaPortal.Configuration;
using MediaPortal.Database;
using MediaPortal.GUI.Library;

#endregion
namespace MediaPortal.Picture.Database
{
  /// <summary>
  /// EF takes the provider settings for this context from SQLiteDatabaseConfiguration.
  /// </summary>
  [DbConfigurationType(typeof(SQLiteDatabaseConfiguration))]
  public class PictureDatabase : DbContext
  {
    #region vars

    /// <summary>
    /// Needs a connection string named PictureDatabase in the application configuration; without it
    /// the context fails on first use.
    /// </summary>
    public PictureDatabase()
      : base("name=PictureDatabase")
    {
    }

    /// <summary>
    /// Set names are plural, while the Table attributes on the entities keep the singular table
    /// names. Renaming a set therefore does not change the table it reads.
    /// </summary>
    public virtual DbSet<author> authors { get; set; }

    public virtual DbSet<byline> bylines { get; set; }

    public virtual DbSet<camera> cameras { get; set; }

    public virtual DbSet<city> cities { get; set; }

    public virtual DbSet<copyright> copyrights { get; set; }

    public virtual DbSet<copyrightnotice> copyrightnotices { get; set; }

    public virtual DbSet<country> countries { get; set; }

    public virtual DbSet<exifdata> exifdatas { get; set; }

    public virtual DbSet<exposurecompensation> exposurecompensations { get; set; }

    public virtual DbSet<exposuremode> exposuremodes { get; set; }

    public virtual DbSet<exposureprogram> exposureprograms { get; set; }

    public virtual DbSet<exposuretime> exposuretimes { get; set; }

    public virtual DbSet<flash> flashes { get; set; }

    public virtual DbSet<focallength> focallengths { get; set; }

    public virtual DbSet<focallength35mm> focallength35mms { get; set; }

    public virtual DbSet<fstop> fstops { get; set; }

    public virtual DbSet<gpslocation> gpslocations { get; set; }

    public virtual DbSet<iso> isos { get; set; }

    public virtual DbSet<keyword> keywords { get; set; }

    public virtual DbSet<keywordpicture> keywordpictures { get; set; }

    public virtual DbSet<lens> lenses { get; set; }

    public virtual DbSet<meteringmode> meteringmodes { get; set; }

    public virtual DbSet<orientation> orientations { get; set; }

    public virtual DbSet<picture> pictures { get; set; }

    public virtual DbSet<scenecapturetype> scenecapturetypes { get; set; }

    public virtual DbSet<scenetype> scenetypes { get; set; }

    public virtual DbSet<sensingmethod> sensingmethods { get; set; }

    public virtual DbSet<shutterspeed> shutterspeeds { get; set; }

    public virtual DbSet<software> softwares { get; set; }

    public virtual DbSet<state> states { get; set; }

    public virtual DbSet<sublocation> sublocations { get; set; }

    public virtual DbSet<usercomment> usercomments { get; set; }

    public virtual DbSet<whitebalance> whitebalances { get; set; }

    /// <summary>
    /// No fluent configuration is added; the attributes in Entities.cs alone define keys, lengths
    /// and table names.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
    }
    #endregion

    #region Methods

    /// <summary>
    /// Builds the database file only when pIsLoad is true. The result of BuildDatabase is dropped,
    /// so a failed build shows only in the log.
    /// </summary>
    public static void InitializeData(bool pIsLoad)
    {
      Log.Debug("PictureDatabase: InitializeData: start");

      if (pIsLoad)
      {
        BuildDatabase();
      }
    }

    /// <summary>
    /// Points StorageHelper at PictureDatabase.db3 and creates it with its tables when it does not exist yet
    /// </summary>
    public static bool BuildDatabase()
    {
      // Stays true unless CreateDatabase returns false or an exception is caught.
      bool result = true;

      Log.Debug("PictureDatabase: BuildDatabase: start");
      try
      {
        // The backslash path goes to CreateDatabase. The next line keeps a copy with forward
        // slashes in StorageHelper.PictureDatabase, for example C:\Data\PictureDatabase.db3
        // becoming C:/Data/PictureDatabase.db3.
        StorageHelper.PictureDatabaseDisk = Config.GetFile(Config.Dir.Database, "PictureDatabase.db3");
        StorageHelper.PictureDatabase = StorageHelper.PictureDatabaseDisk.Replace(@"\", @"/");

        // Each row pairs a table name with its CREATE TABLE statement, and each name equals the
        // Table attribute of an entity in Entities.cs. A table added here needs a matching entity
        // and DbSet, and renaming it on only one side leaves EF querying a table that does not
        // exist. An integer primary key column is SQLite's rowid, but EF still supplies the value
        // because generation is off in the entities.
        result = DatabaseUtility.CreateDatabase(StorageHelper.PictureDatabaseDisk, new string[,]
        {
          { "author", "CREATE TABLE author ( idAuthor integer primary key, strAuthor text)" },
          { "byline", "CREATE TABLE byline ( idByline integer primary key, strByline text)" },
          { "camera", "CREATE TABLE camera ( idCamera integer primary key, strCamera text)" },
          { "city", "CREATE TABLE city ( idCity integer primary key, strCity text)" },
          { "copyright", "CREATE TABLE copyright ( idCopyright integer primary key, strCopyright text)" },
          { "copyrightnotice", "CREATE TABLE copyrightnotice ( idCopyrightNotice integer primary key, strCopyrightNotice text)" },
          { "country", "CREATE TABLE country ( idCountry integer primary key, strCountry text)" },
          { "exifdata", "CREATE TABLE exifdata ( idPicture integer primary key, idCamera integer, idLens integer, idOrientation integer, idFlash integer, idMeteringMode integer, idExposureProgram integer, idExposureMode integer, idSensingMethod integer, idSceneType integer, idSceneCaptureType integer, idWhiteBalance integer, idAuthor integer, idByline integer, idSoftware integer, idUserComment integer, idCopyright integer, idCopyrightNotice integer, idCountry integer, idState integer, idCity integer, idSublocation integer, idISO integer, idExposureTime integer, idExposureCompensation integer, idFStop integer, idShutterSpeed integer, idFocalLength integer, idFocalLength35mm integer, HDR bool, idGPSLocation integer)" },
          { "exposurecompensation", "CREATE TABLE exposurecompensation ( idExposureCompensation integer primary key, strExposureCompensation text)" },
          { "exposuremode", "CREATE TABLE exposuremode ( idExposureMode integer primary key, strExposureMode text)" },
          { "exposureprogram", "CREATE TABLE exposureprogram ( idExposureProgram integer primary key, strExposureProgram text)" },
          { "exposuretime", "CREATE TABLE exposuretime ( idExposureTime integer primary key, strExposureTime text)" },
          { "flash", "CREATE TABLE flash ( idFlash integer primary key, strFlash text)" },
          { "focallength", "CREATE TABLE focallength ( idFocalLength integer primary key, strFocalLength text)" },
          { "focallength35mm", "CREATE TABLE focallength35mm ( idFocalLength35mm integer primary key, strFocalLength35mm text)" },
          { "fstop", "CREATE TABLE fstop ( idFStop integer primary key, strFStop text)" },
          { "gpslocation", "CREATE TABLE gpslocation ( idGPSLocation integer primary key, Latitude real, Longitude real)" },
          { "iso", "CREATE TABLE iso ( idISO integer primary key, strISO text)" },
          { "keyword", "CREATE TABLE keyword ( idKeyword integer primary key, strKeyword text)" },
          { "keywordpicture", "CREATE TABLE keywordpicture ( idKeyword integer, idPicture integer, primary key (idKeyword, idPicture))" },
          { "lens", "CREATE TABLE lens ( idLens integer primary key, strLens text, strLensMake text)" },
          { "meteringmode", "CREATE TABLE meteringmode ( idMeteringMode integer primary key, strMeteringMode text)" },
          { "orientation", "CREATE TABLE orientation ( idOrientation integer primary key, strOrientation text)" },
          { "picture", "CREATE TABLE picture ( idPicture integer primary key, strFile text, iRotation integer, strDateTaken text, iImageWidth integer, iImageHeight integer, iImageXReso integer, iImageYReso integer)" },
          { "scenecapturetype", "CREATE TABLE scenecapturetype ( idSceneCaptureType integer primary key, strSceneCaptureType text)" },
          { "scenetype", "CREATE TABLE scenetype ( idSceneType integer primary key, strSceneType text)" },
          { "sensingmethod", "CREATE TABLE sensingmethod ( idSensingMethod integer primary key, strSensingMethod text)" },
          { "shutterspeed", "CREATE TABLE shutterspeed ( idShutterSpeed integer primary key, strShutterSpeed text)" },
          { "software", "CREATE TABLE software ( idSoftware integer primary key, strSoftware text)" },
          { "state", "CREATE TABLE state ( idState integer primary key, strState text)" },
          { "sublocation", "CREATE TABLE sublocation ( idSublocation integer primary key, strSublocation text)" },
          { "usercomment", "CREATE TABLE usercomment ( idUserComment integer primary key, strUserComment text)" },
          { "whitebalance", "CREATE TABLE whitebalance ( idWhiteBalance integer primary key, strWhiteBalance text)" }
        });
      }
      catch (Exception ex)
      {
        // Failures are logged and returned as false rather than thrown.
        result = false;
        Log.Error(ex);
      }
      Log.Debug("BuildDatabase: end");
      return result;
    }

    #region Tasks

    public static bool ClearDownPictureDB()
    {
      bool returnValue = true;

      Log.Debug("PictureDatabase: ClearDownPictureDB: start");

      try
      {
        // Passes the PictureDatabase member of ClientDatabase as an int to choose which file to
        // vacuum. The empty catch below keeps a ThreadAbortException out of the error log, but the
        // runtime raises it again when that catch ends, so no value is returned in that case.
        DatabaseMethods.VacuumDatabase((int)ClientDatabase.PictureDatabase);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        returnValue = false;
        Log.Error("PictureDatabase: ClearDownPictureDB: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return returnValue;
    }

    #endregion

    #endregion
  }
}
