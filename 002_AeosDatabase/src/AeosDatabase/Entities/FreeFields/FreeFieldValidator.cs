/*
 * Maps dbo.freefieldvalidator through data annotations. Apart from the key, every column is
 * optional: a name, an integer subtype and a class name of up to 100 characters.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldvalidator", Schema = "dbo")]
public sealed class FreeFieldValidator : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Name { get; set; }

    [Column("subtype", TypeName = "int")]
    public int? Subtype { get; set; }

    [Column("classname", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? Classname { get; set; }
}
