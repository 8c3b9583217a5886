/*
 * Maps dbo.freefieldlabel through data annotations: an optional name of up to 50 characters paired
 * with a required language value of up to 15.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldlabel", Schema = "dbo")]
public sealed class FreeFieldLabel : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Name { get; set; }

    [Required]
    [Column("language", TypeName = "varchar(15)")]
    [MaxLength(15)]
    public string Language { get; set; } = "";
}
