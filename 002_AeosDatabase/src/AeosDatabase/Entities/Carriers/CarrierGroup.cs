/*
 * Maps dbo.carriergroup, a named group row with optional profile and unit references and three
 * audience flags. The flags use bit columns, so unlike Carrier's varchar(1) flags they need no
 * converter. Being nullable, each flag reads as null when its column holds no value, not as false.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carriergroup.
/// </summary>
[Table("carriergroup", Schema = "dbo")]
public sealed class CarrierGroup : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("name", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? Name { get; set; }

    /// <summary>
    /// CgType is free text of up to 10 characters; the entity does not check it against any list.
    /// </summary>
    [Column("cgtype", TypeName = "varchar(10)")]
    [MaxLength(10)]
    public string? CgType { get; set; }

    [Required]
    [Column("networkid", TypeName = "int")]
    public int NetworkId { get; set; }

    #endregion

    #region Related IDs

    /// <summary>
    /// Id for carrier profile.
    /// </summary>
    [Column("profileobjectid", TypeName = "bigint")]
    public long? ProfileId { get; set; }

    /// <summary>
    /// Id of object that holds this carrier group.
    /// </summary>
    [Column("unitobjectid", TypeName = "bigint")]
    public long? UnitId { get; set; }

    #endregion

    #region Technical properties

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
    #endregion

    #region Person properties

    [Column("description", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? Description { get; set; }

    /// <summary>
    /// Three-state value: a test such as ForEmployees == true treats null the same as false, while
    /// ForEmployees == false does not match null.
    /// </summary>
    [Column("foremployees", TypeName = "bit")]
    public bool? ForEmployees { get; set; }

    [Column("forvisitors", TypeName = "bit")]
    public bool? ForVisitors { get; set; }

    [Column("forcontractors", TypeName = "bit")]
    public bool? ForContractors { get; set; }
    #endregion
}
