/*
 * Entity Framework entity classes for the dimension, image, media and moviecollectionfanart
 * tables. Every primary key is marked DatabaseGenerated None, so callers must assign the id
 * themselves before inserting. Rows refer to each other only through plain long id columns, with
 * no navigation properties, so any join has to be written explicitly.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("dimension")]
    public class dimension
    {
        /// <summary>
        /// With generation turned off, inserting two rows that carry the same id conflicts on the
        /// key.
        /// </summary>
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idDimension { get; set; }
        [Required]
        public int iHeight { get; set; }
        [Required]
        public int iWidth { get; set; }
    }
}

namespace MediaPortal.Fanart.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("image")]
    public class image
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idImage { get; set; }
        [Required]
        public long idMedia { get; set; }
        /// <summary>
        /// The ratio and dimension links are optional, so an image row can have neither; idMedia,
        /// by contrast, is required.
        /// </summary>
        public Nullable<long> idRatio { get; set; }
        public Nullable<long> idDimension { get; set; }
        /// <summary>
        /// Required together with StringLength(512) makes Entity Framework validation reject a null
        /// filename, or one longer than 512 characters, on save.
        /// </summary>
        [Required]
        [StringLength(512)]
        public string strFilename { get; set; }
        [Required]
        [StringLength(512)]
        public string strSourcePath { get; set; }
    }
}

namespace MediaPortal.Fanart.Database
{
    using System;
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("media")]
    public class media
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idMedia { get; set; }
        [Required]
        public long idProvider { get; set; }
        public Nullable<long> idCategory { get; set; }
        public Nullable<long> idKey { get; set; }
        [StringLength(128)]
        public string strKey { get; set; }
        /// <summary>
        /// Access and change times are stored as text of at most 20 characters, not as date
        /// columns.
        /// </summary>
        [StringLength(20)]
        public string strLastAccess { get; set; }
        [StringLength(20)]
        public string strTimestamp { get; set; }
        /// <summary>
        /// These are non-nullable bools, so a row built in code without setting them is saved with
        /// false.
        /// </summary>
        public bool isAvailableRandom { get; set; }
        public bool isEnabled { get; set; }
        public bool isProtected { get; set; }
    }
}

namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("moviecollectionfanart")]
    public class moviecollectionfanart
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idMovieCollectionFanart { get; set; }
        [StringLength(512)]
        public string strName { get; set; }
        [StringLength(20)]
        public string strTimestamp { get; set; }
    }
}
