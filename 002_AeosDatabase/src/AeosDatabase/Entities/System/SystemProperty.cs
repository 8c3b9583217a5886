/*
 * Maps dbo.systemproperty, where each row stores one setting as text: a key name, a value of up to
 * 1024 characters, a value-type string, optional map key fields and a required user id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.System;

[Table("systemproperty", Schema = "dbo")]
public sealed class SystemProperty : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Column("keyname", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? KeyName { get; set; }
 
    /// <summary>
    /// The value is always kept as a string whatever Valuetype says; this class does no conversion,
    /// so readers must parse it themselves.
    /// </summary>
    [Column("value", TypeName = "varchar(1024)")]
    [MaxLength(1024)]
    public string? Value { get; set; }
 
    [Column("valuetype", TypeName = "varchar(255)")]
    [MaxLength(255)]
    public string? Valuetype { get; set; }
 
    [Column("resourcestring", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? ResourceString { get; set; }
 
    [Required]
    [Column("modifiable", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool IsModifiable { get; set; }
 
    [Column("mapkeytype", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? MapKeyType { get; set; }
 
    [Column("mapkey", TypeName = "varchar(512)")]
    [MaxLength(512)]
    public string? MapKey { get; set; }
 
    [Required]
    [Column("userid", TypeName = "bigint")]
    public long UserId { get; set; }
}
