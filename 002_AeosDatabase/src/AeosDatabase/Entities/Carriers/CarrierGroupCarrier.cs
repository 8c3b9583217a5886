/*
 * Maps dbo.carriergroup_carrier, a link row with its own objectid key that places one carrier in
 * one carrier group. Only raw ids are held, so the group and the carrier must be queried
 * separately.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Links a carrier to a carriergroup.
/// </summary>
[Table("carriergroup_carrier", Schema = "dbo")]
public sealed class CarrierGroupCarrier : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    #endregion

    #region Carrier groups properties

    /// <summary>
    /// GroupId refers to a CarrierGroup.Id and CarrierId to a Carrier.Id, but no ForeignKey or
    /// navigation is declared for either.
    /// </summary>
    [Required]
    [Column("groupobjectid", TypeName = "bigint")]
    public long GroupId { get; set; }

    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    #endregion

    #region Technical properties

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    #endregion
}
