/*
 * Maps two tables, one of path strings and one of name/value settings, as Entity Framework
 * entities.
 */
using System.Data.Entity;
using System.ComponentModel.DataAnnotations.Schema;
using System.ComponentModel.DataAnnotations;

namespace MediaPortal.Folder.Database {
    [Table("tblPath")]
    public class tblPath {
        /// <summary>
        /// With DatabaseGeneratedOption.None the database does not generate this key, so callers
        /// must assign a unique id before saving.
        /// </summary>
        [Key]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public long idPath { get; set; }

        [Required]
        [StringLength(512)]
        public string strPath { get; set; }
    }

    [Table("tblSetting")]
    public class tblSetting {
        [Key]
        [DatabaseGeneratedAttribute(DatabaseGeneratedOption.None)]
        public long idSetting { get; set; }

        public long idPath { get; set; }

        [Required]
        [StringLength(20)]
        public string tagName { get; set; }

        /// <summary>
        /// int.MaxValue leaves the value's length effectively unbounded.
        /// </summary>
        [Required]
        [StringLength(int.MaxValue)]
        public string tagValue { get; set; }
    }
}
