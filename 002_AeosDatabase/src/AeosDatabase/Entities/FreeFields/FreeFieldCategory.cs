/*
 * Maps the dbo.freefieldcategory table through data annotations alone. Each attribute fixes the
 * lower-case column name and the SQL type, so the property names can differ from the database
 * names.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldcategory", Schema = "dbo")]
public sealed class FreeFieldCategory : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("carriertype", TypeName = "int")]
    public int CarrierTypeId { get; set; }

    [Required]
    [Column("sequence", TypeName = "int")]
    public int Sequence { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Column("filtertype", TypeName = "int")]
    public int? FilterType { get; set; }

    /// <summary>
    /// Defaults to an empty string so a new category meets the required, non-nullable column before
    /// a name is set.
    /// </summary>
    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
}
