/*
 * Maps dbo.tokenreplacement, which records a pair of identifier ids, the new one and the replaced
 * one, together with replacement and withdrawal dates. Both ids are required plain bigints with no
 * navigation properties, so the tokens themselves must be loaded with separate queries.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Tokens;

/// <summary>
/// Represents a token replacement operation.
/// </summary>
[Table("tokenreplacement", Schema = "dbo")]
public sealed class TokenReplacement : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("newidentifierobjectid", TypeName = "bigint")]
    public long NewIdentifierId { get; set; }
 
    [Required]
    [Column("replacedidentifierobjectid", TypeName = "bigint")]
    public long ReplacedIdentifierId { get; set; }
 
    [Column("replacementdate", TypeName = "datetime")]
    public DateTime? ReplacementDate { get; set; }
 
    [Column("withdrawaldate", TypeName = "datetime")]
    public DateTime? WithdrawalDate { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Required]
    [Column("withdrawn", TypeName = "bit")]
    public bool WithDrawn { get; set; }
}
