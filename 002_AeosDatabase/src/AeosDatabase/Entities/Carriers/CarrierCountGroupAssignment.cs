/*
 * Maps dbo.carriercountgroupassignment, a link row that pairs a carrier id with a count group id;
 * it declares neither an Id column nor navigation properties.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carriercountgroup assignment.
/// </summary>
[Table("carriercountgroupassignment", Schema = "dbo")]
public sealed class CarrierCountGroupAssignment : IAeosEntity
{
    [Required]
    [Column("carrieroid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    [Required]
    [Column("countgroupoid", TypeName = "bigint")]
    public long CountGroupId { get; set; }
}
