/*
 * Maps dbo.freefieldlookup. Each row carries a value for the free field named by FreeFieldId, with
 * optional parent, localization and warning references.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldlookup", Schema = "dbo")]
public sealed class FreeFieldLookup : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("freefieldobjectid", TypeName = "bigint")]
    public long FreeFieldId { get; set; }

    [Column("value", TypeName = "varchar(300)")]
    [MaxLength(300)]
    public string? Value { get; set; }

    /// <summary>
    /// FreeFieldId, this key and FreeFieldWarningId are plain bigint columns. The class declares no
    /// navigations, so related rows must be joined on these keys explicitly.
    /// </summary>
    [Column("freefieldparentobjectid", TypeName = "bigint")]
    public long? FreeFieldParentId { get; set; }

    [Column("externalvalue", TypeName = "varchar(128)")]
    [MaxLength(128)]
    public string? ExternalValue { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Column("localized_oid", TypeName = "bigint")]
    public long? LocalizedId { get; set; }

    [Column("freefieldwarningobjectid", TypeName = "bigint")]
    public long? FreeFieldWarningId { get; set; }
}
