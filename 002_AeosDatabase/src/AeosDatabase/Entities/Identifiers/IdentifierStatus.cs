/*
 * Maps one row of dbo.identifierstatus to an entity that EF Core reads and writes through its
 * attributes, with objectid as the key.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AeosDatabase.Entities.Tokens;

namespace AeosDatabase.Entities.Identifiers;

/// <summary>
/// Represents the status of a token. It also displays the removal date and cause of the status.
/// </summary>
[Table("identifierstatus", Schema = "dbo")]
public sealed class IdentifierStatus : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
 
    [Required]
    [Column("action", TypeName = "int")]
    public int Action { get; set; }
 
    /// <summary>
    /// Stored as a bare id with no navigation property, so EF Core creates no relationship from it
    /// and cannot load the block reason with this row.
    /// </summary>
    [Column("blockreasonobjectid", TypeName = "bigint")]
    public long? BlockReasonId { get; set; }
 
    [Column("removaldate", TypeName = "datetime")]
    public DateTime? RemovalDate { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    /// <summary>
    /// Required bit, so every row carries an explicit removed flag alongside the nullable
    /// RemovalDate.
    /// </summary>
    [Required]
    [Column("removed", TypeName = "bit")]
    public bool IsRemoved { get; set; }
}
