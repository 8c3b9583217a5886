/*
 * Maps dbo.carrierproperty, holding one value of one property definition for one carrier, so extra
 * carrier attributes live in rows rather than in columns.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier property instance.
/// </summary>
[Table("carrierproperty", Schema = "dbo")]
public sealed class CarrierProperty : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("propertydefinitionobjectid", TypeName = "bigint")]
    public long PropertyDefinitionId { get; set; }

    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    #endregion

    #region Carrier property properties

    /// <summary>
    /// Value is kept as text of up to 100 characters and may be null; no parsing or typing happens
    /// in this entity.
    /// </summary>
    [Column("value", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? Value { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
    #endregion
}
