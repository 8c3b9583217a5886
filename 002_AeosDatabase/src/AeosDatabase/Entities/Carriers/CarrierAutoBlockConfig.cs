/*
 * Maps dbo.carrierautoblockconfig, holding for one carrier type an inactivity period in days and
 * an optional block reason id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Configuration of automatic carrier blocking.
/// </summary>
[Table("carrierautoblockconfig", Schema = "dbo")]
public sealed class CarrierAutoBlockConfig : IAeosEntity
{
    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    /// <summary>
    /// A required whole number of days; the entity sets no lower bound, so zero or negative values
    /// are not rejected here.
    /// </summary>
    [Required]
    [Column("inactiveperiodindays", TypeName = "int")]
    public int InactivePeriodInDays { get; set; }

    [Column("blockreasonoid", TypeName = "bigint")]
    public long? BlockReasonId { get; set; }

    [Required]
    [Column("carriertype", TypeName = "int")]
    public int CarrierType { get; set; }

    #region Technical properties

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    #endregion
}
