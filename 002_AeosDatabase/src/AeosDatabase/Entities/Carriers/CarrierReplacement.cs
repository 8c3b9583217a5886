using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier replacement
/// Table: dbo.carrierreplacement
/// </summary>
[Table("carrierreplacement", Schema = "dbo")]
public sealed class CarrierReplacement : IAeosEntity
{
    /// <summary>
    /// Database generated Id
    /// Column: objectid, value: bigint
    /// </summary>
    [Required][Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
    /// <summary>
    /// Primary key of the source carrier
    /// Column: sourceoid, value: bigint
    /// </summary>
    [Required]
    [Column("sourceoid", TypeName = "bigint")]
    public long SourceId { get; set; }
    /// <summary>
    /// Define the type of the source carrier
    /// 0 = Card, 1 = Employee, 2 = Visitor, 4 = Car, 5 = Contractor
    /// Column: sourcetype, value: int
    /// </summary>
    [Required]
    [Column("sourcetype", TypeName = "int")]
    public int SourceType { get; set; }
    /// <summary>
    /// Primary key of the destination carrier
    /// Column: destinationoid, value: bigint
    /// </summary>
    [Required]
    [Column("destinationoid", TypeName = "bigint")]
    public long DestinationId { get; set; }
    /// <summary>
    /// Define the type of the destination carrier
    /// 0 = Card, 1 = Employee, 2 = Visitor, 4 = Car, 5 = Contractor
    /// Column: destinationtype, value: int
    /// </summary>
    [Required]
    [Column("destinationtype", TypeName = "int")]
    public int DestinationType { get; set; }
    /// <summary>
    /// Status of custody removal
    /// Column: removalstatus, value: int
    /// </summary>
    [Required]
    [Column("removalstatus", TypeName = "int")]
    public int RemovalStatus { get; set; }
    /// <summary>
    /// Effective date of removal
    /// Column: removaldate, value: datetime
    /// </summary>
    [Column("removaldate", TypeName = "datetime")]
    public DateTime? RemovalDate { get; set; }
    /// <summary>
    /// Property UniqueId
    /// Column: uniqueid, value: varchar(36)
    /// </summary>
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
}
