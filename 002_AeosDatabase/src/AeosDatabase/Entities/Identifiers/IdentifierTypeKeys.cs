/*
 * Maps dbo.identifiertype_keys, which holds read and write key strings in three sets: current, old
 * and default. Every key column is required, holds up to 25 characters and starts as an empty
 * string, so a newly built instance saves blanks rather than nulls. No navigation points here from
 * the classes shown; rows are matched only by id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Identifiers;

[Table("identifiertype_keys", Schema = "dbo")]
public sealed class IdentifierTypeKeys : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Required]
    [Column("readkey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string ReadKey { get; set; } = "";
 
    [Required]
    [Column("writekey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string WriteKey { get; set; } = "";
 
    [Required]
    [Column("oldreadkey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string OldReadKey { get; set; } = "";
 
    [Required]
    [Column("oldwritekey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string OldWriteKey { get; set; } = "";
 
    [Required]
    [Column("defaultreadkey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string DefaultReadKey { get; set; } = "";
 
    [Required]
    [Column("defaultwritekey", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string DefaultWriteKey { get; set; } = "";
}
