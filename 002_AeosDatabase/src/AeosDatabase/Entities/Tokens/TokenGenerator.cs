/*
 * Maps dbo.tokengenerator, where each row holds a required type string of up to 10 characters and
 * optional configuration text of up to 2000 characters, stored unparsed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Tokens;

/// <summary>
/// Represents token generation based on external system data.
/// </summary>
[Table("tokengenerator", Schema = "dbo")]
public sealed class TokenGenerator : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("configuration", TypeName = "varchar(2000)")]
    [MaxLength(2000)]
    public string? Configuration { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Required]
    [Column("type", TypeName = "varchar(10)")]
    [MaxLength(10)]
    public string Type { get; set; } = "";
}
