/*
 * Maps dbo.tokenassignment, one row per link between a carrier and a token, with assignment,
 * withdrawal and end-validity dates. The attributes declare both foreign keys. The configuration
 * class names Carrier.TokenAssignments as the collection at the carrier's end.
 */
using AeosDatabase.Entities.Carriers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace AeosDatabase.Entities.Tokens;

/// <summary>
/// Represents a link between Token and a Carrier.
/// </summary>
[Table("tokenassignment", Schema = "dbo")]
public sealed class TokenAssignment : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    /// <summary>
    /// JsonIgnore breaks the cycle through Carrier.TokenAssignments, so serializing an assignment
    /// does not serialize its carrier.
    /// </summary>
    [ForeignKey("CarrierId")]
    [JsonIgnore]
    public Carrier? Carrier { get; set; }
 
    /// <summary>
    /// The column is identifierobjectid while the property is TokenId; the ForeignKey attribute
    /// below refers to the property name, not the column.
    /// </summary>
    [Required]
    [Column("identifierobjectid", TypeName = "bigint")]
    public long TokenId { get; set; }

    [ForeignKey("TokenId")]
    public Token? Token { get; set; }
 
    [Column("assignmentdate", TypeName = "datetime")]
    public DateTime? AssignmentDate { get; set; }
 
    [Column("withdrawaldate", TypeName = "datetime")]
    public DateTime? WithdrawalDate { get; set; }
 
    [Column("endvaliditydate", TypeName = "datetime")]
    public DateTime? EndValidityDate { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    /// <summary>
    /// Required flag stored apart from the nullable WithdrawalDate; the class does not set one from
    /// the other.
    /// </summary>
    [Required]
    [Column("withdrawn", TypeName = "bit")]
    public bool Withdrawn { get; set; }
}


internal sealed class TokenAssignmentConfiguration : IEntityTypeConfiguration<TokenAssignment>
{
    public void Configure(EntityTypeBuilder<TokenAssignment> builder)
    {
        builder
            .HasOne(p => p.Carrier)
            .WithMany(p => p.TokenAssignments)
            .HasForeignKey(p => p.CarrierId);
    }
}
