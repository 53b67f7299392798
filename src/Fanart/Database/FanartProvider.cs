/*
 * Entity for the provider table: a caller-assigned numeric id mapped to a required provider name
 * of at most 128 characters.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("provider")]
    public class provider
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idProvider { get; set; }
        [Required]
        [StringLength(128)]
        public string strProvider { get; set; }
    }
}
