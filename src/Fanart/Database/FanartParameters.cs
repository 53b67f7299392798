/*
 * Entity for the param table, a key-value store whose text key is the primary key, with key and
 * value both capped at 128 characters.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("param")]
    public class param
    {
        [Key]
        [StringLength(128)]
        public string strParam { get; set; }
        [StringLength(128)]
        public string strValue { get; set; }
    }
}
