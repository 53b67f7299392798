/*
 * Defines the Entity Framework context for the music database, with one DbSet per music entity,
 * plus static setup and maintenance routines. The context takes its connection from the
 * configuration entry named MusicDatabase and its provider setup from SQLiteDatabaseConfiguration.
 * BuildDatabase records the database file path in StorageHelper and asks DatabaseUtility to create
 * the tables, and InitializeData calls it only when its flag is set. ClearDownMusicDB vacuums the
 * store through DatabaseMethods.
 */
#region Usings

using System;
using System.Data.Entity;
using System.Threading;

using MediaPortal.Configuration;
using MediaPortal.Database;
using MediaPortal.GUI.Library;

#endregion

namespace MediaPortal.Music.Database
{
  /// <summary>
  /// EF reads the provider and services for this context from SQLiteDatabaseConfiguration rather
  /// than from its defaults.
  /// </summary>
  [DbConfigurationType(typeof(SQLiteDatabaseConfiguration))]
  public class MusicDatabase : DbContext
  {
    #region vars

    /// <summary>
    /// With the name= form, EF requires a connection string called MusicDatabase in the application
    /// configuration, and using the context fails if it is absent.
    /// </summary>
    public MusicDatabase()
      : base("name=MusicDatabase")
    {
    }

    /// <summary>
    /// Each set's table comes from its entity class's mapping. That name must match a table created
    /// in BuildDatabase, or queries on the set fail.
    /// </summary>
    public virtual DbSet<album> albums { get; set; }
    public virtual DbSet<albumartistrole> albumartistroles { get; set; }
    public virtual DbSet<albumartistrolestyle> albumartistrolestyles { get; set; }
    public virtual DbSet<albumartistroletone> albumartistroletones { get; set; }
    public virtual DbSet<albumgenre> albumgenres { get; set; }
    public virtual DbSet<albummbinfo> albummbinfos { get; set; }
    public virtual DbSet<artist> artists { get; set; }
    public virtual DbSet<artistinfo> artistinfos { get; set; }
    public virtual DbSet<artistinstrument> artistinstruments { get; set; }
    public virtual DbSet<artistrole> artistroles { get; set; }
    public virtual DbSet<composer> composers { get; set; }
    public virtual DbSet<genremusic> genremusics { get; set; }
    public virtual DbSet<instrument> instruments { get; set; }
    public virtual DbSet<lastfmuser> lastfmusers { get; set; }
    public virtual DbSet<rolemusic> rolemusics { get; set; }
    public virtual DbSet<style> styles { get; set; }
    public virtual DbSet<tone> tones { get; set; }
    public virtual DbSet<track> tracks { get; set; }
    public virtual DbSet<trackartistrole> trackartistroles { get; set; }
    public virtual DbSet<trackartistrolestyle> trackartistrolestyles { get; set; }
    public virtual DbSet<trackartistroletone> trackartistroletones { get; set; }
    public virtual DbSet<trackcomposer> trackcomposers { get; set; }

    /// <summary>
    /// No fluent configuration is added, so keys and table names come only from attributes and
    /// conventions on the entity classes.
    /// </summary>
    protected override void OnModelCreating(DbModelBuilder modelBuilder)
    {
    }

    #endregion

    #region Methods

    /// <summary>
    /// Points StorageHelper at MusicDatabase.db3 and creates it with its tables when it does not exist yet
    /// </summary>
    public static bool BuildDatabase()
    {
      // Starts true and is replaced by CreateDatabase's result, so false means either creation
      // reported failure or an exception was thrown.
      bool result = true;

      Log.Debug("MusicDatabase: BuildDatabase: start");
      try
      {
        // The disk path keeps the platform separators. The next line stores a copy with every
        // backslash turned into a slash, so C:\Data\MusicDatabase.db3 becomes
        // C:/Data/MusicDatabase.db3.
        StorageHelper.MusicDatabaseDisk = Config.GetFile(Config.Dir.Database, "MusicDatabase.db3");
        StorageHelper.MusicDatabase = StorageHelper.MusicDatabaseDisk.Replace(@"\", @"/");

        // Each row of the array pairs a table name with its CREATE TABLE statement. Composite
        // primary keys on the link tables, such as albumgenre (idAlbum, idGenre), stop the same
        // pair from being stored twice.
        result = DatabaseUtility.CreateDatabase(StorageHelper.MusicDatabaseDisk, new string[,]
        {
          { "album", "CREATE TABLE album ( idAlbum integer primary key, strPath text, strAlbum text, iYear integer, iRating integer, iDisc integer, iNumDisc integer, iNumTracks integer, iDuration integer, strImage text, strFileType text, strFullCodec text, strBitRateMode text, iFavorite bool, iBPM integer, iBitRate integer, iChannels integer, iSampleRate integer, strReview text)" },
          { "albumartistrole", "CREATE TABLE albumartistrole ( idAlbumArtistRole integer primary key, idAlbum integer, idArtistRole integer)" },
          { "albumartistrolestyle", "CREATE TABLE albumartistrolestyle ( idAlbumArtistRole integer, idStyle integer, primary key (idAlbumArtistRole, idStyle))" },
          { "albumartistroletone", "CREATE TABLE albumartistroletone ( idAlbumArtistRole integer, idTone integer, primary key (idAlbumArtistRole, idTone))" },
          { "albumgenre", "CREATE TABLE albumgenre ( idAlbum integer, idGenre integer, primary key (idAlbum, idGenre))" },
          { "albummbinfo", "CREATE TABLE albummbinfo ( idAlbum integer primary key, strMBArtistId text, strMBReleaseArtistId text, strMBDiscId text, strMBReleaseCountry text, strMBReleaseGroupId text, strMBReleaseId text, strMBReleaseStatus text, strMBReleaseType text, strMBTrackId text)" },
          { "artist", "CREATE TABLE artist ( idArtist integer primary key, strArtist text)" },
          { "artistinfo", "CREATE TABLE artistinfo ( idArtist integer primary key, strBorn text, strYearsActive text, strImage text, strAMGBio text)" },
          { "artistinstrument", "CREATE TABLE artistinstrument ( idArtist integer, idInstrument integer, primary key (idArtist, idInstrument))" },
          { "artistrole", "CREATE TABLE artistrole ( idArtistRole integer primary key, idArtist integer, idRole integer)" },
          { "composer", "CREATE TABLE composer ( idComposer integer primary key, strComposer text)" },
          { "genre", "CREATE TABLE genre ( idGenre integer primary key, strGenre text)" },
          { "instrument", "CREATE TABLE instrument ( idInstrument integer primary key, strInstrument text)" },
          { "lastfmusers", "CREATE TABLE lastfmusers ( idLastFMUser integer primary key, strUserName text, strSK text)" },
          { "role", "CREATE TABLE role ( idRole integer primary key, strRole text)" },
          { "style", "CREATE TABLE style ( idStyle integer primary key, strStyle text)" },
          { "tone", "CREATE TABLE tone ( idTone integer primary key, strTone text)" },
          { "track", "CREATE TABLE track ( idTrack integer primary key, idAlbum integer, strFilename text, strTrack text, iTrack integer, iDuration integer, iTimesPlayed integer, iRating integer, iFavorite integer, dateLastPlayed text, dateAdded text, strLyrics text, strComment text)" },
          { "trackartistrole", "CREATE TABLE trackartistrole ( idTrackArtistRole integer primary key, idTrack integer, idArtistRole integer)" },
          { "trackartistrolestyle", "CREATE TABLE trackartistrolestyle ( idTrackArtistRole integer, idStyle integer, primary key (idTrackArtistRole, idStyle))" },
          { "trackartistroletone", "CREATE TABLE trackartistroletone ( idTrackArtistRole integer, idTone integer, primary key (idTrackArtistRole, idTone))" },
          { "trackcomposer", "CREATE TABLE trackcomposer ( idTrack integer, idComposer integer, primary key (idTrack, idComposer))" }
        });
      }
      catch (Exception ex)
      {
        // Any failure while resolving the path or creating the tables is logged and reported as
        // false rather than thrown.
        result = false;
        Log.Error(ex);
      }
      Log.Debug("BuildDatabase: end");
      return result;
    }

    public static void InitializeData(bool pIsLoad)
    {
      Log.Debug("MusicDatabase: InitializeData: start");

      // With pIsLoad false nothing runs. The bool from BuildDatabase is discarded either way, so
      // callers of this method cannot see a failed build.
      if (pIsLoad)
      {
        BuildDatabase();
      }
    }

    #region Tasks

    public static bool ClearDownMusicDB()
    {
      bool returnValue = true;

      Log.Debug("MusicDatabase: ClearDownMusicDB: start");

      try
      {
        // The enum member is passed as an int to choose which database to vacuum. The empty catch
        // below keeps a ThreadAbortException out of the error log, but the runtime raises it again
        // when that catch ends, so in that case the method does not return normally.
        DatabaseMethods.VacuumDatabase((int)ClientDatabase.MusicDatabase);
      }
      catch (ThreadAbortException) { }
      catch (Exception ex)
      {
        returnValue = false;
        Log.Error("MusicDatabase: ClearDownMusicDB: exception err:{0} inner exception: {1} stack: {2}", ex.Message, ex.InnerException, ex.StackTrace);
      }
      return returnValue;
    }

    #endregion

    #endregion
  }
}
