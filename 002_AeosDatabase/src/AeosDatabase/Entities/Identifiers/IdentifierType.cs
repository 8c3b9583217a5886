/*
 * Maps dbo.identifiertype, which defines a kind of identifier: its length and value range,
 * customer code settings, printing, encoding and labelling switches, and biometric options.
 * Related rows for the type map, key set and generator are held only as nullable ids with no
 * navigation properties. Token links to this class through its own IdentifierType navigation.
 * Several int columns, such as IdentificationType, CustomerCodeType, IdentifierClass, Conversion
 * and BiometricSector, hold coded values as raw ints with no enum mapping.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AeosDatabase.Entities.Tokens;

namespace AeosDatabase.Entities.Identifiers;

[Table("identifiertype", Schema = "dbo")]
public sealed class IdentifierType : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("name", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string Name { get; set; } = "";
 
    [Required]
    [Column("printable", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool IsPrintable { get; set; }
 
    [Column("identifierlength", TypeName = "int")]
    public int? IdentifierLength { get; set; }
 
    /// <summary>
    /// The minimum and maximum are stored as text of up to 32 characters rather than as numbers, so
    /// comparing a value against them means parsing or comparing strings.
    /// </summary>
    [Column("identifierminimum", TypeName = "varchar(32)")]
    [MaxLength(32)]
    public string? IdentifierMinimum { get; set; }
 
    [Column("identifiermaximum", TypeName = "varchar(32)")]
    [MaxLength(32)]
    public string? IdentifierMaximum { get; set; }
 
    [Column("leadingcharacter", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public string? LeadingCharacter { get; set; }
 
    [Required]
    [Column("identificationtype", TypeName = "int")]
    public int IdentificationType { get; set; }
 
    [Required]
    [Column("customercodetype", TypeName = "int")]
    public int CustomerCodeType { get; set; }
 
    [Column("customercodelength", TypeName = "int")]
    public int? CustomerCodeLength { get; set; }
 
    [Required]
    [Column("class", TypeName = "int")]
    public int IdentifierClass { get; set; }
 
    [Column("subtype", TypeName = "varchar(10)")]
    [MaxLength(10)]
    public string? Subtype { get; set; }
 
    [Column("customercode", TypeName = "varchar(10)")]
    [MaxLength(10)]
    public string? CustomerCode { get; set; }
 
    /// <summary>
    /// Plain nullable id with no navigation or foreign-key attribute, so EF Core builds no
    /// relationship from it and the related row needs a separate query.
    /// </summary>
    [Column("identifiertypemapobjectid", TypeName = "bigint")]
    public long? IdentifierTypeMapId { get; set; }
 
    [Required]
    [Column("conversion", TypeName = "int")]
    public int Conversion { get; set; }
 
    [Column("removaldate", TypeName = "datetime")]
    public DateTime? RemovalDate { get; set; }
 
    [Required]
    [Column("biometricsector", TypeName = "int")]
    public int BiometricSector { get; set; }
 
    /// <summary>
    /// Like the map id above, the generator is referenced only by its id value.
    /// </summary>
    [Column("generatorobjectid", TypeName = "bigint")]
    public long? GeneratorId { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Column("printformat", TypeName = "int")]
    public int? PrintFormat { get; set; }
 
    /// <summary>
    /// The key set is also held only as an id, so loading a type never brings its read and write
    /// keys with it.
    /// </summary>
    [Column("identifiertypekeysobjectid", TypeName = "bigint")]
    public long? IdentifierTypeKeysId { get; set; }
 
    [Required]
    [Column("encode", TypeName = "bit")]
    public bool Encode { get; set; }
 
    [Required]
    [Column("printreceipt", TypeName = "bit")]
    public bool PrintReceipt { get; set; }
 
    [Required]
    [Column("identifierleadingzero", TypeName = "bit")]
    public bool IdentifierLeadingZero { get; set; }
 
    [Required]
    [Column("usebadgelabel", TypeName = "bit")]
    public bool UseBadgeLabel { get; set; }
 
    [Required]
    [Column("usethirdpartylabel", TypeName = "bit")]
    public bool UseThirdPartyLabel { get; set; }
 
    [Required]
    [Column("badgelabelalphanumeric", TypeName = "bit")]
    public bool BadgeLabelAlphanumeric { get; set; }
 
    [Required]
    [Column("biometricstorage", TypeName = "bit")]
    public bool BiometricStorage { get; set; }
 
    [Required]
    [Column("removed", TypeName = "bit")]
    public bool IsRemoved { get; set; }
 
    [Required]
    [Column("osssoblacklistenabled", TypeName = "bit")]
    public bool OssSoBlacklistEnabled { get; set; }

    [Column("filtertype", TypeName = "int")]
    public int? FilterType { get; set; }
}
