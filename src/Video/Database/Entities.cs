/*
 * Declares one entity class per table of the video database. Each class is mapped by its Table
 * attribute to a table that VideoDatabase.BuildDatabase creates with matching columns, and
 * VideoDatabase exposes each class through one DbSet. Every key is marked
 * DatabaseGeneratedOption.None, so Entity Framework sends the id the caller set rather than
 * expecting the store to make one. Lookup tables such as genre or studio hold an id and a name,
 * and the classes with two keys link a movie to those ids. Relations exist only as matching id
 * values: no class has navigation properties or ForeignKey attributes.
 */
#region Using directives

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace MediaPortal.Video.Database
{
  /// <summary>
  /// The Table name overrides EF's pluralizing convention, which would otherwise map this class to
  /// a table named actors. The build test reads this attribute and checks that the named table
  /// exists in the file.
  /// </summary>
  [Table("actor")]
  public class actor
  {
    /// <summary>
    /// Because the key is not store-generated, an actor added without setting idActor is inserted
    /// as 0, and a second such insert clashes on the primary key.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idActor { get; set; }

    /// <summary>
    /// StringLength sets the model's maximum length, which EF validation checks on SaveChanges. The
    /// SQLite text column itself sets no limit.
    /// </summary>
    [StringLength(256)]
    public string strActor { get; set; }
  }

  /// <summary>
  /// Keyed by the same idActor as actor, so an actor has at most one info row, joined only by
  /// sharing the key.
  /// </summary>
  [Table("actorinfo")]
  public class actorinfo
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idActor { get; set; }

    /// <summary>
    /// Dates are held as text of at most 20 characters rather than DateTime, so EF does no date
    /// conversion on them.
    /// </summary>
    [StringLength(20)]
    public string dateofbirth { get; set; }

    [StringLength(512)]
    public string placeofbirth { get; set; }

    /// <summary>
    /// A length of int.MaxValue lifts the practical limit for long free text such as a mini
    /// biography.
    /// </summary>
    [StringLength(int.MaxValue)]
    public string minibio { get; set; }

    [StringLength(int.MaxValue)]
    public string biography { get; set; }

    [StringLength(512)]
    public string thumbURL { get; set; }

    [StringLength(20)]
    public string dateofdeath { get; set; }

    [StringLength(512)]
    public string placeofdeath { get; set; }

    [StringLength(20)]
    public string lastupdate { get; set; }
  }

  [Table("actorrole")]
  public class actorrole
  {
    /// <summary>
    /// With two Key attributes, EF6 needs Column Order to know the sequence of the composite key,
    /// and building the model fails without it. Order 0 and 1 match primary key (idActor, idRole)
    /// in the CREATE TABLE text.
    /// </summary>
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idActor { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idRole { get; set; }
  }

  [Table("bookmark")]
  public class bookmark
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idBookmark { get; set; }

    /// <summary>
    /// Here idMovie is a plain column rather than the key, so one movie can have many bookmarks,
    /// each with its own idBookmark.
    /// </summary>
    public long idMovie { get; set; }

    public double fTime { get; set; }
  }

  [Table("collection")]
  public class collection
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCollection { get; set; }

    [StringLength(256)]
    public string strCollection { get; set; }
  }

  [Table("country")]
  public class country
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCountry { get; set; }

    [StringLength(128)]
    public string strCountry { get; set; }
  }

  [Table("genre")]
  public class genre
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idGenre { get; set; }

    [StringLength(128)]
    public string strGenre { get; set; }
  }

  [Table("language")]
  public class language
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idLanguage { get; set; }

    [StringLength(128)]
    public string strLanguage { get; set; }
  }

  [Table("movie")]
  public class movie
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    /// <summary>
    /// Holds a path.idPath value. Neither this class nor the CREATE TABLE text declares a foreign
    /// key, so a movie whose path row is missing is not rejected.
    /// </summary>
    public long idPath { get; set; }

    [StringLength(512)]
    public string strFilename { get; set; }

    [StringLength(128)]
    public string discid { get; set; }

    public bool isStacked { get; set; }

    public bool hasSubtitles { get; set; }

    public int iduration { get; set; }

    [StringLength(20)]
    public string dateAdded { get; set; }

    [StringLength(20)]
    public string lastupdate { get; set; }
  }

  [Table("movieactorrole")]
  public class movieactorrole
  {
    /// <summary>
    /// Each pair of idMovie and idActorRole can appear only once, so linking the same movie and
    /// role twice fails on the primary key.
    /// </summary>
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idActorRole { get; set; }
  }

  [Table("moviecollection")]
  public class moviecollection
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCollection { get; set; }
  }

  [Table("moviecountry")]
  public class moviecountry
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCountry { get; set; }
  }

  [Table("moviegenre")]
  public class moviegenre
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idGenre { get; set; }
  }

  [Table("moviehistory")]
  public class moviehistory
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovieHistory { get; set; }

    [StringLength(512)]
    public string strTitle { get; set; }

    [StringLength(20)]
    public string IMDBId { get; set; }

    [StringLength(20)]
    public string TMDBNumber { get; set; }

    [StringLength(20)]
    public string dateWatched { get; set; }
  }

  [Table("movieinfo")]
  public class movieinfo
  {
    /// <summary>
    /// Shares its key with movie, so a movie has at most one movieinfo row.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    public long idDirector { get; set; }

    [StringLength(int.MaxValue)]
    public string strPlotOutline { get; set; }

    [StringLength(int.MaxValue)]
    public string strPlot { get; set; }

    [StringLength(512)]
    public string strTagLine { get; set; }

    [StringLength(128)]
    public string strVotes { get; set; }

    public double fRating { get; set; }

    /// <summary>
    /// iYear is the only nullable value-type property in these classes, so a NULL year loads as
    /// null. A NULL in any other numeric or bool column cannot fill its non-nullable property, and
    /// the read fails.
    /// </summary>
    public long? iYear { get; set; }

    [StringLength(512)]
    public string strPictureURL { get; set; }

    [StringLength(512)]
    public string strTitle { get; set; }

    [StringLength(20)]
    public string IMDBId { get; set; }

    /// <summary>
    /// Refers to an mpaa row by id only, with no declared relation.
    /// </summary>
    public long idMPAA { get; set; }

    [StringLength(int.MaxValue)]
    public string strUserReview { get; set; }

    [StringLength(512)]
    public string strFanartURL { get; set; }

    [StringLength(512)]
    public string strSortTitle { get; set; }

    [StringLength(20)]
    public string TMDBNumber { get; set; }

    [StringLength(20)]
    public string LocalDBNumber { get; set; }

    public int iUserRating { get; set; }

    [StringLength(int.MaxValue)]
    public string Awards { get; set; }
  }

  [Table("movielanguage")]
  public class movielanguage
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idLanguage { get; set; }
  }

  [Table("moviemediainfo")]
  public class moviemediainfo
  {
    /// <summary>
    /// Keyed by idMovie alone, so each movie has at most one media info row.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [StringLength(128)]
    public string videoCodec { get; set; }

    [StringLength(128)]
    public string videoResolution { get; set; }

    [StringLength(128)]
    public string aspectRatio { get; set; }

    [StringLength(128)]
    public string audioCodec { get; set; }

    [StringLength(128)]
    public string audioChannels { get; set; }

    public bool is3D { get; set; }

    public bool isHDR { get; set; }
  }

  [Table("moviestudio")]
  public class moviestudio
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idStudio { get; set; }
  }

  [Table("movieurl")]
  public class movieurl
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [StringLength(128)]
    public string database { get; set; }

    [StringLength(512)]
    public string title { get; set; }

    [StringLength(512)]
    public string url { get; set; }

    [StringLength(512)]
    public string imdburl { get; set; }
  }

  [Table("movieusergroup")]
  public class movieusergroup
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idUserGroup { get; set; }
  }

  [Table("moviewriter")]
  public class moviewriter
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idWriter { get; set; }
  }

  [Table("mpaa")]
  public class mpaa
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMPAA { get; set; }

    [StringLength(128)]
    public string strMPAA { get; set; }
  }

  [Table("part")]
  public class part
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    /// <summary>
    /// The second key part is the file name, so one movie can have several part rows, one per
    /// distinct file name. DatabaseGenerated None on a string key only stops EF from expecting the
    /// store to fill it in.
    /// </summary>
    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [StringLength(512)]
    public string strFilename { get; set; }

    public int iduration { get; set; }
  }

  [Table("path")]
  public class path
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idPath { get; set; }

    [StringLength(512)]
    public string strPath { get; set; }

    [StringLength(256)]
    public string cdlabel { get; set; }
  }

  [Table("resume")]
  public class resume
  {
    /// <summary>
    /// Keyed by idMovie alone, so a movie has one resume row holding a single stop time and watch
    /// count. A second insert for the same movie fails instead of adding a row.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMovie { get; set; }

    public int stoptime { get; set; }

    public int iwatchedPercent { get; set; }

    public int timeswatched { get; set; }

    [StringLength(20)]
    public string dateWatched { get; set; }

    [StringLength(int.MaxValue)]
    public string resumeData { get; set; }

    public int bdtitle { get; set; }
  }

  [Table("role")]
  public class role
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idRole { get; set; }

    [StringLength(256)]
    public string strRole { get; set; }
  }

  [Table("studio")]
  public class studio
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idStudio { get; set; }

    [StringLength(256)]
    public string strStudio { get; set; }
  }

  [Table("usergroup")]
  public class usergroup
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idUserGroup { get; set; }

    [StringLength(256)]
    public string strUserGroup { get; set; }

    [StringLength(512)]
    public string strUserGroupDescription { get; set; }

    [StringLength(int.MaxValue)]
    public string strRule { get; set; }
  }

  [Table("videothumbblist")]
  public class videothumbblist
  {
    /// <summary>
    /// The key is the path text itself. Under SQLite's default BINARY collation, two paths that
    /// differ only in letter case count as different keys.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    [StringLength(512)]
    public string strPath { get; set; }

    [StringLength(20)]
    public string strExpires { get; set; }

    [StringLength(20)]
    public string strFileDate { get; set; }

    [StringLength(20)]
    public string strFileSize { get; set; }
  }

  [Table("writer")]
  public class writer
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idWriter { get; set; }

    [StringLength(256)]
    public string strWriter { get; set; }
  }
}
