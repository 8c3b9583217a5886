/*
 * Maps dbo.freefieldwarning: a warning text of up to 300 characters with a required name, plus
 * optional localization references held as bare bigint keys.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldwarning", Schema = "dbo")]
public sealed class FreeFieldWarning : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("value", TypeName = "varchar(300)")]
    [MaxLength(300)]
    public string? Value { get; set; }

    /// <summary>
    /// Unlike the flag columns of FreeFieldDefinition, this column is a SQL bit, so it maps to
    /// bool? directly with no converter, and null stays distinct from false.
    /// </summary>
    [Column("enablepopup", TypeName = "bit")]
    public bool? EnablePopup { get; set; }

    [Column("localized_name_oid", TypeName = "bigint")]
    public long? LocalizedNameId { get; set; }

    [Column("localized_value_oid", TypeName = "bigint")]
    public long? LocalizedValueId { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
}
