/*
 * Entity for the recordlabel table: a caller-assigned id with an optional MBId, name and text
 * timestamp, each length-limited; recordlabelalbum rows carry this id in their own idRecordLabel
 * column.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("recordlabel")]
    public class recordlabel
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idRecordLabel { get; set; }
        [StringLength(128)]
        public string MBId { get; set; }
        [StringLength(128)]
        public string strName { get; set; }
        [StringLength(20)]
        public string strTimestamp { get; set; }
    }
}
