/*
 * Maps one row of dbo.freefieldassignment, which attaches a value for one free-field definition to
 * one carrier and can also point to a lookup entry. The entity class declares the columns and the
 * three foreign-key navigations with attributes. The configuration class describes the carrier
 * link from the fluent side, naming Carrier.FreeFieldAssignments as the collection at the other
 * end.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;
using AeosDatabase.Entities.Carriers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefieldassignment", Schema = "dbo")]
public sealed class FreeFieldAssignment : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    /// <summary>
    /// JsonIgnore keeps the carrier out of serialized output. The carrier holds a
    /// FreeFieldAssignments collection, so serializing in both directions would loop back to this
    /// assignment.
    /// </summary>
    [ForeignKey("CarrierId")]
    [JsonIgnore]
    public Carrier? Carrier { get; set; }
 
    [Required]
    [Column("freefieldobjectid", TypeName = "bigint")]
    public long FreeFieldId { get; set; }
    
    [ForeignKey("FreeFieldId")]
    public FreeFieldDefinition? FreeFieldDefinition { get; set; }
 
    [Column("value", TypeName = "varchar(300)")]
    [MaxLength(300)]
    public string? Value { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Column("dtype", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public string? DType { get; set; }
 
    /// <summary>
    /// Nullable, so an assignment can exist with no lookup entry.
    /// </summary>
    [Column("freefieldlookupobjectid", TypeName = "bigint")]
    public long? FreeFieldLookupId { get; set; }
    
    [ForeignKey("FreeFieldLookupId")]
    public FreeFieldLookup? FreeFieldLookup { get; set; }
}

/// <summary>
/// Declares one carrier to many assignments, with CarrierId as the key and
/// Carrier.FreeFieldAssignments as the inverse collection.
/// </summary>
internal sealed class FreeFieldAssignmentConfiguration : IEntityTypeConfiguration<FreeFieldAssignment>
{
    public void Configure(EntityTypeBuilder<FreeFieldAssignment> builder)
    {
        builder
            .HasOne(p => p.Carrier)
            .WithMany(p => p.FreeFieldAssignments)
            .HasForeignKey(p => p.CarrierId);
    }
}
