using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier property definition, such as Key Card
/// Table: dbo.carrierpropertydefinition
/// </summary>
[Table("carrierpropertydefinition", Schema = "dbo")]
public sealed class CarrierPropertyDefinition : IAeosEntity
{
    /// <summary>
    /// Database generated Id
    /// Column: objectid, value: bigint
    /// </summary>
    [Required][Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
    /// <summary>
    /// Property name in UI
    /// Column: name, value: varchar(50)
    /// </summary>
    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
    /// <summary>
    /// Property name in network
    /// Column: networkname, value: varchar(50)
    /// </summary>
    [Column("networkname", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? NetworkName { get; set; }
    /// <summary>
    /// Property field type
    /// Column: propertyfieldtype, value: int
    /// </summary>
    [Required]
    [Column("propertyfieldtype", TypeName = "int")]
    public int PropertyFieldType { get; set; }
    /// <summary>
    /// Property free field category name
    /// Column: freefieldcategoryname, value: varchar(50)
    /// </summary>
    [Column("freefieldcategoryname", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? FreeFieldCategoryName { get; set; }
    /// <summary>
    /// Property free field definition name
    /// Column: freefielddefinitionname, value: varchar(50)
    /// </summary>
    [Column("freefielddefinitionname", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? FreeFieldDefinitionName { get; set; }
    /// <summary>
    /// Property UniqueId
    /// Column: uniqueid, value: varchar(36)
    /// </summary>
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
}
