/*
 * Maps two database tables to Entity Framework entity classes, with attributes setting table
 * names, keys and column lengths.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

#pragma warning disable 1591

namespace MediaPortal.Fanart.Database
{
  public partial class FanartDatabase : DbContext
  {
  }

  [Table("blacklist")]
  public class blacklist
  {
    /// <summary>
    /// The database does not generate this key, so callers must set it before saving.
    /// </summary>
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idBlacklist { get; set; }
    [StringLength(512)]
    public string strOnlineName { get; set; }
    [StringLength(512)]
    public string strFilename { get; set; }
  }

  [Table("category")]
  public class category
  {
    [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
    public long idCategory { get; set; }
    /// <summary>
    /// Nullable, so a category may have no parent.
    /// </summary>
    public long? idParentCategory { get; set; }
    [Required]
    [StringLength(128)]
    public string strCategory { get; set; }
  }
}
