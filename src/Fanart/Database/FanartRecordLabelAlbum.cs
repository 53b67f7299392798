/*
 * Entity for the recordlabelalbum table, linking an album MBId string to a record label through a
 * plain long idRecordLabel; no foreign key is declared, so Entity Framework does not enforce that
 * link.
 */
namespace MediaPortal.Fanart.Database
{
    using System.ComponentModel.DataAnnotations;
    using System.ComponentModel.DataAnnotations.Schema;
    
    [Table("recordlabelalbum")]
    public class recordlabelalbum
    {
        [Key]
        [DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long idRecordLabelAlbum { get; set; }
        public long idRecordLabel { get; set; }
        [StringLength(128)]
        public string albumMBId { get; set; }
    }
}
