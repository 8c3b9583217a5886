/*
 * Maps dbo.carriergroup_childgroup, where each row nests ChildGroupId under ParentGroupId, so
 * carrier groups form a hierarchy out of plain id pairs.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents the link between a parent carriergroup and a child carriergroup.
/// </summary>
[Table("carriergroup_childgroup", Schema = "dbo")]
public sealed class CarrierGroupChildGroup : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    /// <summary>
    /// No navigation properties are declared, so walking the hierarchy means repeated lookups on
    /// these two ids.
    /// </summary>
    [Required]
    [Column("parentgroupobjectid", TypeName = "bigint")]
    public long ParentGroupId { get; set; }

    [Required]
    [Column("childgroupobjectid", TypeName = "bigint")]
    public long ChildGroupId { get; set; }

    #endregion

    #region Technical properties

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    #endregion
}
