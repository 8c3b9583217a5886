using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;

namespace AeosDatabase.Entities.Identifiers;

/// <summary>
/// Represents the maximum tokens allowed to be assigned to a carrier.
/// </summary>
[Table("identifiertype_maxid", Schema = "dbo")]
[Keyless]
public sealed class IdentifierTypeMaxId : IAeosEntity
{
    /// <summary>
    /// The table has no key, so EF Core can read these rows but cannot track them or save changes
    /// to them.
    /// </summary>
    [Required]
    [Column("identifiertype_objectid", TypeName = "bigint")]
    public long IdentifierTypeId { get; set; }
 
    [Required]
    [Column("carriertype", TypeName = "int")]
    public int CarrierType { get; set; }
 
    [Column("maximum", TypeName = "int")]
    public int? Maximum { get; set; }
}
