/*
 * Entity for the ratio table, pairing a caller-assigned id with a required double ratio value.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("ratio")]
    public class ratio
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idRatio { get; set; }
        [Required]
        public double iRatio { get; set; }
    }
}
