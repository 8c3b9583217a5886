/*
 * Maps dbo.carrier_personassignment, relating two carriers with an optional one-character relation
 * type. Both ids point at Carrier, so each id carries its own ForeignKey attribute to keep the two
 * relationships apart.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a person (relationship)assignment.
/// </summary>
[Table("carrier_personassignment", Schema = "dbo")]
public sealed class CarrierPersonAssignment : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    [ForeignKey(nameof(CarrierId))]
    public Carrier? Carrier { get; set; }

    /// <summary>
    /// Read from the relatedpersonid column; it names the other party of the relation as a Carrier
    /// id.
    /// </summary>
    [Required]
    [Column("relatedpersonid", TypeName = "bigint")]
    public long RelatedCarrierId { get; set; }

    /// <summary>
    /// There is no inverse list on Carrier for this side, so these assignments are reached only by
    /// querying this table.
    /// </summary>
    [ForeignKey(nameof(RelatedCarrierId))]
    public Carrier? RelatedCarrier { get; set; }

    [Column("ptype", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public string? RelationType { get; set; }
    #endregion
}
