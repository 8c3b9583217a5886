/*
 * Maps dbo.freefieldlookupfilter: a named filter with an optional description, tied to one free
 * field through the required freefieldoid column.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldlookupfilter", Schema = "dbo")]
public sealed class FreeFieldLookupFilter : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("description", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Description { get; set; }

    /// <summary>
    /// The column name freefieldoid differs from freefieldobjectid used in the lookup table, and no
    /// navigation is declared.
    /// </summary>
    [Required]
    [Column("freefieldoid", TypeName = "bigint")]
    public long FreeFieldId { get; set; }

    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
}
