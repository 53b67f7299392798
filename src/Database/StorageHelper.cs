/*
 * Defines enums that identify a target database, an operation and an entity kind, plus a static
 * holder for database path strings and helpers that convert between enum members and their
 * Description text. The path properties are plain get/set pairs over static fields that start as
 * null, and the class never checks or opens those paths. GetDescription reads a member's
 * DescriptionAttribute, and GetEnumValue uses it to find the member whose description equals a
 * given string. ToCollection pairs each member's name with its numeric value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Reflection;

using MediaPortal.Configuration;
using MediaPortal.GUI.Library;
using MediaPortal.Picture.Database;
using MediaPortal.Video.Database;

namespace MediaPortal.Database
{
  #region Enums

  /// <summary>
  /// Numbering starts at 1, so no member equals 0. That keeps the 0 returned by GetEnumValue on no
  /// match from colliding with a real member. The same holds for Transaction and Entity.
  /// </summary>
  public enum ClientDatabase
  {
    [Description("Fanart Database")]
    FanartDatabase = 1,
    [Description("Folder Database")]
    FolderDatabase,
    [Description("Music Database")]
    MusicDatabase,
    [Description("Picture Database")]
    PictureDatabase,
    [Description("Video Database")]
    VideoDatabase
  }

  /// <summary>
  /// The Process methods in DataManager compare these as ints against TypeQueue.Transaction and act
  /// only on Add and Delete; Update and Vacuum change no row there.
  /// </summary>
  public enum Transaction
  {
    [Description("Add")]
    Add = 1,
    [Description("Delete")]
    Delete,
    [Description("Update")]
    Update,
    [Description("Vacuum")]
    Vacuum,
  }

  /// <summary>
  /// Values run consecutively from Actor = 1, so inserting a member in the middle shifts every
  /// later number and changes the meaning of any int already stored or queued. Descriptions are not
  /// always the member name: IMDBMovieInfo is described as "IMDB Movie Info", so GetEnumValue needs
  /// the exact description text.
  /// </summary>
  public enum Entity
  {
    [Description("Actor")]
    Actor = 1,
    [Description("Actor Info")]
    ActorInfo,
    [Description("Actor Role")]
    ActorRole,
    [Description("Album")]
    Album,
    [Description("Album Artist Role")]
    AlbumArtistRole,
    [Description("Album Artist Role Style")]
    AlbumArtistRoleStyle,
    [Description("Album Artist Role Tone")]
    AlbumArtistRoleTone,
    [Description("Album Genre")]
    AlbumGenre,
    [Description("Album Info")]
    AlbumInfo,
    [Description("Artist")]
    Artist,
    [Description("Artist Info")]
    ArtistInfo,
    [Description("Artist Instrument")]
    ArtistInstument,
    [Description("Artist Role")]
    ArtistRole,
    [Description("Author")]
    Author,
    [Description("Blacklist")]
    Blacklist,
    [Description("Book Mark")]
    Bookmark,
    [Description("Byline")]
    Byline,
    [Description("Camera")]
    Camera,
    [Description("Category")]
    Category,
    [Description("City")]
    City,
    [Description("Collection")]
    Collection,
    [Description("Composer")]
    Composer,
    [Description("Copyright")]
    Copyright,
    [Description("Copyright Notice")]
    CopyrightNotice,
    [Description("Country")]
    Country,
    [Description("Country Picture")]
    CountryPicture,
    [Description("Dimension")]
    Dimension,
    [Description("Exif Data")]
    ExifData,
    [Description("Exposure Compensation")]
    ExposureCompensation,
    [Description("Exposure Mode")]
    ExposureMode,
    [Description("Exposure Program")]
    ExposureProgram,
    [Description("Exposure Time")]
    ExposureTime,
    [Description("Flash")]
    Flash,
    [Description("Focal Length 35mm")]
    FocalLength35mm,
    [Description("Focal Length")]
    FocalLength,
    [Description("FStop")]
    FStop,
    [Description("Genre")]
    Genre,
    [Description("Genre Music")]
    GenreMusic,
    [Description("GPS Location")]
    GPSLocation,
    [Description("IMDB Movie Info")]
    IMDBMovieInfo,
    [Description("Image")]
    Image,
    [Description("Instrument")]
    Instrument,
    [Description("ISO")]
    ISO,
    [Description("Keyword")]
    Keyword,
    [Description("Keyword Picture")]
    KeywordPicture,
    [Description("Language")]
    Language,
    [Description("Last FM User")]
    LastFMUser,
    [Description("Lens")]
    Lens,
    [Description("Media")]
    Media,
    [Description("Metering Mode")]
    MeteringMode,
    [Description("Movie")]
    Movie,
    [Description("Movie Actor Role")]
    MovieActorRole,
    [Description("Movie Collection")]
    MovieCollection,
    [Description("Movie Collection Fanart")]
    MovieCollectionFanart,
    [Description("Movie Country")]
    MovieCountry,
    [Description("Movie Genre")]
    MovieGenre,
    [Description("Movie History")]
    MovieHistory,
    [Description("Movie Info")]
    MovieInfo,
    [Description("Movie Language")]
    MovieLanguage,
    [Description("Movie Media Info")]
    MovieMediaInfo,
    [Description("Movie  Studio")]
    MovieStudio,
    [Description("Movie Url")]
    MovieUrl,
    [Description("Movie User Group")]
    MovieUserGroup,
    [Description("Movie  Writer")]
    MovieWriter,
    [Description("MPAA")]
    MPAA,
    [Description("Orientation")]
    Orientation,
    [Description("Param")]
    Param,
    [Description("Part")]
    Part,
    [Description("Path")]
    Path,
    [Description("Picture")]
    Picture,
    [Description("Privider")]
    Provider,
    [Description("Ratio")]
    Ratio,
    [Description("Record Label")]
    RecordLabel,
    [Description("Record Label Album")]
    RecordLabelAlbum,
    [Description("Resume")]
    Resume,
    [Description("Role")]
    Role,
    [Description("Role Music")]
    RoleMusic,
    [Description("Scene Capture Type")]
    SceneCaptureType,
    [Description("Scene Type")]
    SceneType,
    [Description("Sensing Method")]
    SensingMethod,
    [Description("Shutter Speed")]
    ShutterSpeed,
    [Description("Software")]
    Software,
    [Description("State")]
    State,
    [Description("Style")]
    Style,
    [Description("Studio")]
    Studio,
    [Description("Sub-Location")]
    SubLocation,
    [Description("tblPath")]
    TblPath,
    [Description("tblSetting")]
    TblSetting,
    [Description("Tone")]
    Tone,
    [Description("Track")]
    Track,
    [Description("Track Artist Role")]
    TrackArtistRole,
    [Description("Track Artist Role Style")]
    TrackArtistRoleStyle,
    [Description("Track Artist Role Tone")]
    TrackArtistRoleTone,
    [Description("Track Composer")]
    TrackComposer,
    [Description("User Comment")]
    UserComment,
    [Description("User Group")]
    UserGroup,
    [Description("Video Thumb BList")]
    VideoThumbBList,
    [Description("White Balance")]
    WhiteBalance,
    [Description("Writer")]
    Writer
  }

  #endregion

  /// <summary>
  /// Holds the paths as process-wide static state, which is read and written without locking.
  /// </summary>
  public static class StorageHelper
  {
    /// <summary>
    /// Each database has a pair of fields, a plain one and a Disk variant, and all of them start as
    /// null.
    /// </summary>
    private static string fanartDatabase = null;
    private static string fanartDatabaseDisk = null;

    private static string folderDatabase = null;
    private static string folderDatabaseDisk = null;

    private static string musicDatabase = null;
    private static string musicDatabaseDisk = null;

    private static string pictureDatabase = null;
    private static string pictureDatabaseDisk = null;

    private static string videoDatabase = null;
    private static string videoDatabaseDisk = null;

    /// <summary>
    /// Only music and video have Previous fields, and nothing in this class copies current values
    /// into them.
    /// </summary>
    private static string previousMusicDatabaseDisk = null;
    private static string previousMusicDatabase = null;
    private static string previousVideoDatabaseDisk = null;
    private static string previousVideoDatabase = null;

    #region Properties

    public static string FanartDatabase
    {
      get { return fanartDatabase; }
      set { fanartDatabase = value; }
    }

    public static string FanartDatabaseDisk
    {
      get { return fanartDatabaseDisk; }
      set { fanartDatabaseDisk = value; }
    }

    public static string FolderDatabase
    {
      get { return folderDatabase; }
      set { folderDatabase = value; }
    }

    public static string FolderDatabaseDisk
    {
      get { return folderDatabaseDisk; }
      set { folderDatabaseDisk = value; }
    }

    public static string MusicDatabase
    {
      get { return musicDatabase; }
      set { musicDatabase = value; }
    }

    public static string MusicDatabaseDisk
    {
      get { return musicDatabaseDisk; }
      set { musicDatabaseDisk = value; }
    }

    public static string PictureDatabase
    {
      get { return pictureDatabase; }
      set { pictureDatabase = value; }
    }

    public static string PictureDatabaseDisk
    {
      get { return pictureDatabaseDisk; }
      set { pictureDatabaseDisk = value; }
    }

    public static string VideoDatabase
    {
      get { return videoDatabase; }
      set { videoDatabase = value; }
    }

    public static string VideoDatabaseDisk
    {
      get { return videoDatabaseDisk; }
      set { videoDatabaseDisk = value; }
    }

    public static string PreviousMusicDatabaseDisk
    {
      get { return previousMusicDatabaseDisk; }
      set { previousMusicDatabaseDisk = value; }
    }

    public static string PreviousMusicDatabase
    {
      get { return previousMusicDatabase; }
      set { previousMusicDatabase = value; }
    }

    public static string PreviousVideoDatabaseDisk
    {
      get { return previousVideoDatabaseDisk; }
      set { previousVideoDatabaseDisk = value; }
    }

    public static string PreviousVideoDatabase
    {
      get { return previousVideoDatabase; }
      set { previousVideoDatabase = value; }
    }

    /// <summary>
    /// For Transaction the result is ("Add",1), ("Delete",2), ("Update",3), ("Vacuum",4), because
    /// Enum.GetValues returns the members in ascending value order. A T that is not an enum makes
    /// Enum.GetValues throw ArgumentException.
    /// </summary>
    public static Collection<KeyValuePair<string, int>> ToCollection<T>()
    {
      Collection<KeyValuePair<string, int>> collection = new Collection<KeyValuePair<string, int>>();

      // The int loop variable unboxes each value, which works for enums backed by int, as all
      // three here are.
      foreach (int value in Enum.GetValues(typeof(T)))
      {
        collection.Add(new KeyValuePair<string, int>(Enum.GetName(typeof(T), value), value));
      }
      return collection;
    }

    public static string GetDescription(Enum en)
    {
      // GetMember finds the field for a named member. An undefined value such as (Transaction)9
      // turns into the text "9", matches no member, and so "9" is returned.
      MemberInfo[] memberInfo = en.GetType().GetMember(en.ToString());
      if (memberInfo != null && memberInfo.Length > 0)
      {
        // Only the first DescriptionAttribute is read. A member without one falls back to its
        // name.
        object[] attribs = memberInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
        if (attribs != null && attribs.Length > 0)
          return ((DescriptionAttribute)attribs[0]).Description;
      }
      return en.ToString();
    }

    /// <summary>
    /// Scans the members in value order and compares with ==, which is ordinal and case-sensitive.
    /// GetEnumValue&lt;ClientDatabase&gt;("Video Database") returns 5, but "video database" returns
    /// 0.
    /// </summary>
    public static int GetEnumValue<T>(string pDescription)
    {
      int returnValue = 0;

      foreach (Enum wEnum in Enum.GetValues(typeof(T)))
      {
        if (GetDescription(wEnum) == pDescription)
        {
          // An enum's GetHashCode is that of its underlying value, and for an int this is the
          // value itself, e.g. 2 for Transaction.Delete.
          returnValue = wEnum.GetHashCode();
          break;
        }
      }
      return returnValue;
    }

    #endregion
  }
}
