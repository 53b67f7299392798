/*
 * Gives Entity Framework access to the video tables and creates the SQLite file that holds them.
 * VideoDatabase is a DbContext with one DbSet per entity class, connected through the configured
 * connection string named VideoDatabase and the SQLiteDatabaseConfiguration setup. BuildDatabase
 * works out the file path, stores it on StorageHelper in two forms, and passes CREATE TABLE text
 * for each table to DatabaseUtility.CreateDatabase. ClearDownVideoDB passes this database's
 * ClientDatabase number to DatabaseMethods.VacuumDatabase. Both static methods log their
 * exceptions and report them as false rather than throwing.
 */
#region Usings

using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Threading;

using MediaPortal.Configuration;
using MediaPortal.Database;
using MediaPortal.GUI.Library;

#endregion

namespace MediaPortal.Video.Database
{
  /// <summary>
  /// EF takes the provider and service setup for this context from the code-based
  /// SQLiteDatabaseConfiguration type.
  /// </summary>
  [DbConfigurationType(typeof(SQLiteDatabaseConfiguration))]
  public class VideoDatabase : DbContext
  {
    #region vars

    /// <summary>
    /// The name= form makes EF look up a connection string called VideoDatabase in the application
    /// config and throw if none exists, instead of treating the text as a database name.
    /// </summary>
    public VideoDatabase()
      : base("name=VideoDatabase")
    {
    }

    /// <summary>
    /// Each public DbSet property names an entity that EF maps. The build test finds entity types
    /// by reflecting over these properties, so a new table needs a DbSet here, a class in Entities
    /// and a row in BuildDatabase's table list.
    /// </summary>
    public virtual DbSet<actor> actors { get; set; }

    public virtual DbSet<actorinfo> actorinfos { get; set; }

    public virtual DbSet<actorrole> actorroles { get; set; }

    public virtual DbSet<bookmark> bookmarks { get; set; }

    public virtual DbSet<collection> collections { get; set; }

    public virtual DbSet<country> countries { get; set; }

    public virtual DbSet<genre> genres { get; set; }

    public virtual DbSet<language> languages { get; set; }

    public virtual DbSet<movie> movies { get; set; }

    public virtual DbSet<movieactorrole> movieactorroles { get; set; }

    public virtual DbSet<moviecollection> moviecollections { get; set; }

    public virtual DbSet<moviecountry> moviecountries { get; set; }

    public virtual DbSet<moviegenre> moviegenres { get; set; }

    public virtual DbSet<moviehistory> moviehistories { get; set; }

    public virtual DbSet<movieinfo> movieinfos { get; set; }

    public virtual DbSet<movielanguage> movielanguages { get; set; }

    public virtual DbSet<moviemediainfo> moviemediainfos { get; set; }

    public virtual DbSet<moviestudio> moviestudios { get; set; }

    public virtual DbSet<movieurl> movieurls { get; set; }

    public virtual DbSet<movieusergroup> movieusergroups { get; set; }

    public virtual DbSet<moviewriter> moviewriters { get; set; }

    public virtual DbSet<mpaa> mpaas { get; set; }

    public virtual DbSet<part> parts { get; set; }

    public virtual DbSet<path> paths { get; set; }

    public virtual DbSet<resume> resumes { get; set; }

    public virtual DbSet<role> roles { get; set; }

    public virtual DbSet<studio> studios { get; set; }

    public virtual DbSet<usergroup> usergroups { get; set; }

    public virtual DbSet<videothumbblist> videothumbblists { get; set; }

    public virtual DbSet<writer> writers { get; set; }

    /// <summary>
    /// Left empty, so the model comes only from EF conventions and the attributes on the entity
    /// classes. Table names come from Table, and keys and their order come from Key and Column.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Cache of the videothumbblist table, kept up to date by DataManager.ProcessVideoThumbBList
    /// </summary>
    public static List<videothumbblist> videoThumbBListList { get; set; } = new List<videothumbblist>();

    /// <summary>
    /// Points StorageHelper at VideoDatabase.db3 and creates it with its tables when it does not exist yet
    /// </summary>
    public static bool BuildDatabase()
    {
      // Stays true only if CreateDatabase reports success; an exception anywhere in the try block
      // sets it to false.
      bool result = true;

      Log.Debug("VideoDatabase: BuildDatabase: start");
      try
      {
        // Builds the full file path from the configured database folder. With a folder of
        // C:\MP\database this gives C:\MP\database\VideoDatabase.db3, the form passed to
        // CreateDatabase below.
        StorageHelper.VideoDatabaseDisk = Config.GetFile(Config.Dir.Database, "VideoDatabase.db3");
        // Stores the same path with forward slashes, here C:/MP/database/VideoDatabase.db3; the
        // disk form keeps its backslashes.
        StorageHelper.VideoDatabase = StorageHelper.VideoDatabaseDisk.Replace(@"\", @"/");

        // Each row pairs a table name with its CREATE TABLE text. Columns must match the entity
        // properties in name and kind, because EF reads these tables through the classes in
        // Entities. An integer primary key column becomes SQLite's rowid alias, and each
        // two-column primary key lists its columns in the same order as the Column Order
        // attributes.
        result = DatabaseUtility.CreateDatabase(StorageHelper.VideoDatabaseDisk, new string[,]
        {
          { "actor", "CREATE TABLE actor ( idActor integer primary key, strActor text)" },
          { "actorinfo", "CREATE TABLE actorinfo ( idActor integer primary key, dateofbirth text, placeofbirth text, minibio text, biography text, thumbURL text, dateofdeath text, placeofdeath text, lastupdate text)" },
          { "actorrole", "CREATE TABLE actorrole ( idActor integer, idRole integer, primary key (idActor, idRole))" },
          { "bookmark", "CREATE TABLE bookmark ( idBookmark integer primary key, idMovie integer, fTime real)" },
          { "collection", "CREATE TABLE collection ( idCollection integer primary key, strCollection text)" },
          { "country", "CREATE TABLE country ( idCountry integer primary key, strCountry text)" },
          { "genre", "CREATE TABLE genre ( idGenre integer primary key, strGenre text)" },
          { "language", "CREATE TABLE language ( idLanguage integer primary key, strLanguage text)" },
          { "movie", "CREATE TABLE movie ( idMovie integer primary key, idPath integer, strFilename text, discid text, isStacked bool, hasSubtitles bool, iduration integer, dateAdded text, lastupdate text)" },
          { "movieactorrole", "CREATE TABLE movieactorrole ( idMovie integer, idActorRole integer, primary key (idMovie, idActorRole))" },
          { "moviecollection", "CREATE TABLE moviecollection ( idMovie integer, idCollection integer, primary key (idMovie, idCollection))" },
          { "moviecountry", "CREATE TABLE moviecountry ( idMovie integer, idCountry integer, primary key (idMovie, idCountry))" },
          { "moviegenre", "CREATE TABLE moviegenre ( idMovie integer, idGenre integer, primary key (idMovie, idGenre))" },
          { "moviehistory", "CREATE TABLE moviehistory ( idMovieHistory integer primary key, strTitle text, IMDBId text, TMDBNumber text, dateWatched text)" },
          { "movieinfo", "CREATE TABLE movieinfo ( idMovie integer primary key, idDirector integer, strPlotOutline text, strPlot text, strTagLine text, strVotes text, fRating real, iYear integer, strPictureURL text, strTitle text, IMDBId text, idMPAA integer, strUserReview text, strFanartURL text, strSortTitle text, TMDBNumber text, LocalDBNumber text, iUserRating integer, Awards text)" },
          { "movielanguage", "CREATE TABLE movielanguage ( idMovie integer, idLanguage integer, primary key (idMovie, idLanguage))" },
          { "moviemediainfo", "CREATE TABLE moviemediainfo ( idMovie integer primary key, videoCodec text, videoResolution text, aspectRatio text, audioCodec text, audioChannels text, is3D bool, isHDR bool)" },
          { "moviestudio", "CREATE TABLE moviestudio ( idMovie integer, idStudio integer, primary key (idMovie, idStudio))" },
          { "movieurl", "CREATE TABLE movieurl ( idMovie integer primary key, database text, title text, url text, imdburl text)" },
          { "movieusergroup", "CREATE TABLE movieusergroup ( idMovie integer, idUserGroup integer, primary key (idMovie, idUserGroup))" },
          { "moviewriter", "CREATE TABLE moviewriter ( idMovie integer, idWriter integer, primary key (idMovie, idWriter))" },
          { "mpaa", "CREATE TABLE mpaa ( idMPAA integer primary key, strMPAA text)" },
          { "part", "CREATE TABLE part ( idMovie integer, strFilename text, iduration integer, primary key (idMovie, strFilename))" },
          { "path", "CREATE TABLE path ( idPath integer primary key, strPath text, cdlabel text)" },
          { "resume", "CREATE TABLE resume ( idMovie integer primary key, stoptime integer, iwatchedPercent integer, timeswatched integer, dateWatched text, resumeData text, bdtitle integer)" },
          { "role", "CREATE TABLE role ( idRole integer primary key, strRole text)" },
          { "studio", "CREATE TABLE studio ( idStudio integer primary key, strStudio text)" },
          { "usergroup", "CREATE TABLE usergroup ( idUserGroup integer primary key, strUserGroup text, strUserGroupDescription text, strRule text)" },
          { "videothumbblist", "CREATE TABLE videothumbblist ( strPath text primary key, strExpires text, strFileDate text, strFileSize text)" },
          { "writer", "CREATE TABLE writer ( idWriter integer primary key, strWriter text)" }
        });
      }
      catch (Exception ex)
      {
        // Any failure, such as a folder that cannot be created, is reported as false after the
        // full exception is logged.
        result = false;
        Log.Error(ex);
      }
      Log.Debug("BuildDatabase: end");
      return result;
    }

    #endregion

    #region Tasks

    /// <summary>
    /// Queues a vacuum of the VideoDatabase
    /// </summary>
    /// <returns>false on an exception</returns>
    public static bool ClearDownVideoDB()
    {
      // Stays true unless an exception other than ThreadAbortException reaches the second catch.
      bool returnValue = true;

      Log.Debug("VideoDatabase: ClearDownVideoDB: start");

      // A ThreadAbortException is neither logged nor turned into false. On .NET Framework the
      // runtime raises it again at the end of its catch block unless the abort is reset.
      try
      {
        // The enum is cast to its numeric value because VacuumDatabase takes the database as an
        // int.
        DatabaseMethods.VacuumDatabase((int)ClientDatabase.VideoDatabase);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        returnValue = false;
        // Logs the message, the inner exception and the stack trace separately, so the inner cause
        // is recorded as well.
        Log.Error("VideoDatabase: ClearDownVideoDB: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return returnValue;
    }

    #endregion
  }
}
