/*
 * Maps dbo.carriergroupdefinition, one row per group type text, with a flag saying whether
 * multiple group assignments are allowed.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carriergroup definition (i.e. the definition of a carriergroup).
/// </summary>
[Table("carriergroupdefinition", Schema = "dbo")]
public sealed class CarrierGroupDefinition : IAeosEntity
{
    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    /// <summary>
    /// Defaults to an empty string so this non-nullable property is never null before it is set.
    /// </summary>
    [Required]
    [Column("type", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Type { get; set; } = "";

    /// <summary>
    /// Stored as one character in a varchar(1) column; CarrierGroupDefinitionConfiguration supplies
    /// the conversion.
    /// </summary>
    [Required]
    [Column("allowmultiplegroupassignments", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool AllowMultipleGroupAssignments { get; set; }
}
