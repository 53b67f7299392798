/*
 * Declares the Entity Framework entity classes for the picture database. Each class is bound by a
 * Table attribute to the table of the same name that PictureDatabase.BuildDatabase creates. Most
 * are lookup rows holding a long key and one length-limited string, which the DataManager Process
 * methods match by text. exifdata holds one row per picture, keyed by idPicture, with numeric id
 * columns named after the lookup tables, and keywordpicture pairs a keyword id with a picture id
 * under a composite key. Key generation is switched off throughout, so callers supply every id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace MediaPortal.Picture.Database
{
  /// <summary>
  /// This pattern is shared by the single-string lookups below. Table fixes the table name, and Key
  /// with DatabaseGenerated None makes EF insert whatever idAuthor the object carries. StringLength
  /// is checked by EF validation at SaveChanges, not by the SQLite text column.
  /// </summary>
  [Table("author")]
  public class author
  {
    /// <summary>
    /// With generation off, a new author left at the default id 0 is inserted as 0. A second author
    /// with different text and also left at 0 then fails the primary key at SaveChanges.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idAuthor { get; set; }

    /// <summary>
    /// A value longer than 128 characters fails validation in SaveChanges, which ProcessAuthor
    /// catches and turns into a null result.
    /// </summary>
    [StringLength(128)]
    public string strAuthor { get; set; }
  }

  [Table("byline")]
  public class byline
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idByline { get; set; }

    [StringLength(128)]
    public string strByline { get; set; }
  }

  [Table("camera")]
  public class camera
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCamera { get; set; }

    [StringLength(128)]
    public string strCamera { get; set; }
  }

  [Table("city")]
  public class city
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCity { get; set; }

    [StringLength(128)]
    public string strCity { get; set; }
  }

  [Table("copyright")]
  public class copyright
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCopyright { get; set; }

    [StringLength(128)]
    public string strCopyright { get; set; }
  }

  [Table("copyrightnotice")]
  public class copyrightnotice
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCopyrightNotice { get; set; }

    /// <summary>
    /// Allows 512 characters, four times the usual lookup limit.
    /// </summary>
    [StringLength(512)]
    public string strCopyrightNotice { get; set; }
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

  [Table("exifdata")]
  public class exifdata
  {
    /// <summary>
    /// Because idPicture is the key, each picture has at most one exifdata row, and the key value
    /// comes from the caller as it does for the lookups.
    /// </summary>
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idPicture { get; set; }

    /// <summary>
    /// The id columns are plain longs with no navigation properties or ForeignKey attributes. EF
    /// therefore neither loads the rows they name nor checks that those rows exist, and a value of
    /// 0 is stored like any other.
    /// </summary>
    public long idCamera { get; set; }

    public long idLens { get; set; }

    public long idOrientation { get; set; }

    public long idFlash { get; set; }

    public long idMeteringMode { get; set; }

    public long idExposureProgram { get; set; }

    public long idExposureMode { get; set; }

    public long idSensingMethod { get; set; }

    public long idSceneType { get; set; }

    public long idSceneCaptureType { get; set; }

    public long idWhiteBalance { get; set; }

    public long idAuthor { get; set; }

    public long idByline { get; set; }

    public long idSoftware { get; set; }

    public long idUserComment { get; set; }

    public long idCopyright { get; set; }

    public long idCopyrightNotice { get; set; }

    public long idCountry { get; set; }

    public long idState { get; set; }

    public long idCity { get; set; }

    public long idSublocation { get; set; }

    public long idISO { get; set; }

    public long idExposureTime { get; set; }

    public long idExposureCompensation { get; set; }

    public long idFStop { get; set; }

    public long idShutterSpeed { get; set; }

    public long idFocalLength { get; set; }

    public long idFocalLength35mm { get; set; }

    public bool HDR { get; set; }

    public long idGPSLocation { get; set; }
  }

  [Table("exposurecompensation")]
  public class exposurecompensation
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idExposureCompensation { get; set; }

    [StringLength(128)]
    public string strExposureCompensation { get; set; }
  }

  [Table("exposuremode")]
  public class exposuremode
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idExposureMode { get; set; }

    [StringLength(128)]
    public string strExposureMode { get; set; }
  }

  [Table("exposureprogram")]
  public class exposureprogram
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idExposureProgram { get; set; }

    [StringLength(128)]
    public string strExposureProgram { get; set; }
  }

  [Table("exposuretime")]
  public class exposuretime
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idExposureTime { get; set; }

    [StringLength(128)]
    public string strExposureTime { get; set; }
  }

  [Table("flash")]
  public class flash
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idFlash { get; set; }

    [StringLength(128)]
    public string strFlash { get; set; }
  }

  [Table("focallength")]
  public class focallength
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idFocalLength { get; set; }

    [StringLength(128)]
    public string strFocalLength { get; set; }
  }

  [Table("focallength35mm")]
  public class focallength35mm
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idFocalLength35mm { get; set; }

    [StringLength(128)]
    public string strFocalLength35mm { get; set; }
  }

  [Table("fstop")]
  public class fstop
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idFStop { get; set; }

    [StringLength(128)]
    public string strFStop { get; set; }
  }

  [Table("gpslocation")]
  public class gpslocation
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idGPSLocation { get; set; }

    /// <summary>
    /// Latitude and Longitude are doubles with no range check here; the DDL stores them as real.
    /// </summary>
    public double Latitude { get; set; }

    public double Longitude { get; set; }
  }

  [Table("iso")]
  public class iso
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idISO { get; set; }

    [StringLength(128)]
    public string strISO { get; set; }
  }

  [Table("keyword")]
  public class keyword
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idKeyword { get; set; }

    [StringLength(128)]
    public string strKeyword { get; set; }
  }

  [Table("keywordpicture")]
  public class keywordpicture
  {
    /// <summary>
    /// A composite key declared by attributes needs Column Order on each part. This fixes idKeyword
    /// as the first key value and idPicture as the second, for example in the argument order of
    /// Find.
    /// </summary>
    [Key]
    [Column(Order = 0)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idKeyword { get; set; }

    [Key]
    [Column(Order = 1)]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idPicture { get; set; }
  }

  [Table("lens")]
  public class lens
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idLens { get; set; }

    [StringLength(128)]
    public string strLens { get; set; }

    /// <summary>
    /// lens is the only lookup with a second text column, and both columns share the 128-character
    /// limit.
    /// </summary>
    [StringLength(128)]
    public string strLensMake { get; set; }
  }

  [Table("meteringmode")]
  public class meteringmode
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idMeteringMode { get; set; }

    [StringLength(128)]
    public string strMeteringMode { get; set; }
  }

  [Table("orientation")]
  public class orientation
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idOrientation { get; set; }

    [StringLength(128)]
    public string strOrientation { get; set; }
  }

  [Table("picture")]
  public class picture
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idPicture { get; set; }

    /// <summary>
    /// Required makes EF validation reject a null or empty strFile at SaveChanges, and 512
    /// characters is the length limit.
    /// </summary>
    [Required]
    [StringLength(512)]
    public string strFile { get; set; }

    public int iRotation { get; set; }

    /// <summary>
    /// The date taken is kept as text of up to 20 characters rather than as a date type, so any
    /// ordering on it is by string.
    /// </summary>
    [StringLength(20)]
    public string strDateTaken { get; set; }

    /// <summary>
    /// Width, height and the two resolution values are int, while every id is long.
    /// </summary>
    public int iImageWidth { get; set; }

    public int iImageHeight { get; set; }

    public int iImageXReso { get; set; }

    public int iImageYReso { get; set; }
  }

  [Table("scenecapturetype")]
  public class scenecapturetype
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idSceneCaptureType { get; set; }

    [StringLength(128)]
    public string strSceneCaptureType { get; set; }
  }

  [Table("scenetype")]
  public class scenetype
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idSceneType { get; set; }

    [StringLength(128)]
    public string strSceneType { get; set; }
  }

  [Table("sensingmethod")]
  public class sensingmethod
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idSensingMethod { get; set; }

    [StringLength(128)]
    public string strSensingMethod { get; set; }
  }

  [Table("shutterspeed")]
  public class shutterspeed
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idShutterSpeed { get; set; }

    [StringLength(128)]
    public string strShutterSpeed { get; set; }
  }

  [Table("software")]
  public class software
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idSoftware { get; set; }

    [StringLength(128)]
    public string strSoftware { get; set; }
  }

  [Table("state")]
  public class state
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idState { get; set; }

    [StringLength(128)]
    public string strState { get; set; }
  }

  [Table("sublocation")]
  public class sublocation
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idSublocation { get; set; }

    [StringLength(128)]
    public string strSublocation { get; set; }
  }

  [Table("usercomment")]
  public class usercomment
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idUserComment { get; set; }

    [StringLength(512)]
    public string strUserComment { get; set; }
  }

  [Table("whitebalance")]
  public class whitebalance
  {
    [Key]
    [DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idWhiteBalance { get; set; }

    [StringLength(128)]
    public string strWhiteBalance { get; set; }
  }
}
