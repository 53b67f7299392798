/*
 * Maps a music library's database tables to entity classes, using data annotations for table
 * names, keys, required fields and string lengths. Album and track rows carry the main metadata.
 * Artist, genre, composer, instrument, role, style and tone are lookup tables of an id plus a
 * name. The remaining classes link these rows together by id. No class declares navigation
 * properties or foreign keys, so every relationship exists only as matching id values that callers
 * must keep consistent. Most key properties carry DatabaseGeneratedOption.None, so the caller must
 * assign key values before inserting.
 */
#region Using directives

using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

#endregion

namespace MediaPortal.Music.Database
{
  /// <summary>
  /// One row per album, keyed by idAlbum; strPath is the only required column.
  /// </summary>
  [Table("album")]
  public class album
  {
    /// <summary>
    /// With DatabaseGeneratedOption.None the database does not create this value, so two new albums
    /// left at the default 0 would share the same key.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbum { get; set; }

    [Required]
    [StringLength(512)]
    public String strPath { get; set; }

    [StringLength(512)]
    public String strAlbum { get; set; }

    public int iYear { get; set; }

    public int iRating { get; set; }

    public int iDisc { get; set; }

    public int iNumDisc { get; set; }

    public int iNumTracks { get; set; }

    public int iDuration { get; set; }

    [StringLength(512)]
    public String strImage { get; set; }

    [StringLength(128)]
    public String strFileType { get; set; }

    [StringLength(128)]
    public String strFullCodec { get; set; }

    [StringLength(128)]
    public String strBitRateMode { get; set; }

    /// <summary>
    /// Stored as a bool here, while track keeps its own iFavorite as an Int64.
    /// </summary>
    public bool iFavorite { get; set; }

    public int iBPM { get; set; }

    public int iBitRate { get; set; }

    public int iChannels { get; set; }

    public int iSampleRate { get; set; }

    /// <summary>
    /// A length of Int32.MaxValue exceeds any fixed size, so the column is mapped as unbounded text
    /// rather than a sized string.
    /// </summary>
    [StringLength(Int32.MaxValue)]
    public String strReview { get; set; }
  }

  /// <summary>
  /// Pairs an album with an artistrole row and gives that pairing its own id, which the style and
  /// tone link tables below refer to.
  /// </summary>
  [Table("albumartistrole")]
  public class albumartistrole
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbumArtistRole { get; set; }

    public Int64 idAlbum { get; set; }

    public Int64 idArtistRole { get; set; }
  }

  [Table("albumartistrolestyle")]
  public class albumartistrolestyle
  {
    /// <summary>
    /// Two [Key] properties form a composite key, and Column(Order) fixes its order as 0 then 1,
    /// which a multi-part key needs; each style can therefore be attached only once to a given
    /// album-artist-role.
    /// </summary>
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbumArtistRole { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idStyle { get; set; }
  }

  [Table("albumartistroletone")]
  public class albumartistroletone
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbumArtistRole { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTone { get; set; }
  }

  [Table("albumgenre")]
  public class albumgenre
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbum { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idGenre { get; set; }
  }

  /// <summary>
  /// Keyed by idAlbum alone, so an album has at most one row of these strMB strings.
  /// </summary>
  [Table("albummbinfo")]
  public class albummbinfo
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idAlbum { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBArtistId { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseArtistId { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBDiscId { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseCountry { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseGroupId { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseId { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseStatus { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBReleaseType { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strMBTrackId { get; set; }
  }

  [Table("artist")]
  public class artist
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idArtist { get; set; }

    [StringLength(512)]
    public String strArtist { get; set; }
  }

  /// <summary>
  /// Shares idArtist as its key, so an artist has at most one info row.
  /// </summary>
  [Table("artistinfo")]
  public class artistinfo
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idArtist { get; set; }

    [StringLength(20)]
    public String strBorn { get; set; }

    [StringLength(20)]
    public String strYearsActive { get; set; }

    [StringLength(512)]
    public String strImage { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strAMGBio { get; set; }
  }

  /// <summary>
  /// Composite key of (idArtist, idInstrument), so each instrument is listed once per artist;
  /// unlike the other key properties these have no DatabaseGenerated attribute.
  /// </summary>
  [Table("artistinstrument")]
  public class artistinstrument
  {
    [Key]
    [Column(Order = 0)]
    public Int64 idArtist { get; set; }

    [Key]
    [Column(Order = 1)]
    public Int64 idInstrument { get; set; }
  }

  /// <summary>
  /// Pairs an artist with a role; albumartistrole and trackartistrole point at these rows through
  /// idArtistRole.
  /// </summary>
  [Table("artistrole")]
  public class artistrole
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idArtistRole { get; set; }

    public Int64 idArtist { get; set; }

    public Int64 idRole { get; set; }
  }

  [Table("composer")]
  public class composer
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idComposer { get; set; }

    [StringLength(128)]
    public String strComposer { get; set; }
  }

  /// <summary>
  /// The Table attribute binds this class to the "genre" table, so renaming the class leaves the
  /// table name unchanged.
  /// </summary>
  [Table("genre")]
  public class genremusic
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idGenre { get; set; }

    [StringLength(128)]
    public String strGenre { get; set; }
  }

  [Table("instrument")]
  public class instrument
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idInstrument { get; set; }

    [Required]
    [StringLength(128)]
    public String strInstrument { get; set; }
  }

  /// <summary>
  /// The class name is singular, but the Table attribute maps it to "lastfmusers".
  /// </summary>
  [Table("lastfmusers")]
  public class lastfmuser
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idLastFMUser { get; set; }

    [StringLength(128)]
    public String strUserName { get; set; }

    [StringLength(512)]
    public String strSK { get; set; }
  }

  [Table("role")]
  public class rolemusic
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idRole { get; set; }

    [Required]
    [StringLength(128)]
    public String strRole { get; set; }
  }

  [Table("style")]
  public class style
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idStyle { get; set; }

    [StringLength(128)]
    public String strStyle { get; set; }
  }

  [Table("tone")]
  public class tone
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTone { get; set; }

    [StringLength(128)]
    public String strTone { get; set; }
  }

  /// <summary>
  /// One row per file, tied to its album only through the idAlbum value; strFilename is required.
  /// </summary>
  [Table("track")]
  public class track
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTrack { get; set; }

    [Required]
    public Int64 idAlbum { get; set; }

    [Required]
    [StringLength(512)]
    public String strFilename { get; set; }

    [StringLength(512)]
    public String strTrack { get; set; }

    public Int64 iTrack { get; set; }

    public Int32 iDuration { get; set; }

    public Int64 iTimesPlayed { get; set; }

    public Int64 iRating { get; set; }

    public Int64 iFavorite { get; set; }

    /// <summary>
    /// Dates are kept as strings of up to 20 characters, not as DateTime, so parsing them is left
    /// to callers and sorting on them compares text.
    /// </summary>
    [StringLength(20)]
    public String dateLastPlayed { get; set; }

    [StringLength(20)]
    public String dateAdded { get; set; }

    [StringLength(512)]
    public String strLyrics { get; set; }

    [StringLength(Int32.MaxValue)]
    public String strComment { get; set; }
  }

  /// <summary>
  /// Links a track to an artistrole row, mirroring albumartistrole at the track level.
  /// </summary>
  [Table("trackartistrole")]
  public class trackartistrole
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTrackArtistRole { get; set; }

    public Int64 idTrack { get; set; }

    public Int64 idArtistRole { get; set; }
  }

  [Table("trackartistrolestyle")]
  public class trackartistrolestyle
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTrackArtistRole { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idStyle { get; set; }
  }

  [Table("trackartistroletone")]
  public class trackartistroletone
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTrackArtistRole { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTone { get; set; }
  }

  /// <summary>
  /// Composite key of (idTrack, idComposer), so a composer can be attached to a given track only
  /// once.
  /// </summary>
  [Table("trackcomposer")]
  public class trackcomposer
  {
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idTrack { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public Int64 idComposer { get; set; }
  }
}
