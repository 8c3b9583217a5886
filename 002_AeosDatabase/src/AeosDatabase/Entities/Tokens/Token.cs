/*
 * Maps dbo.token, one identifier record with its badge number, labels, block state, status,
 * encoding date and removal date. Only IdentifierType is a navigation property. Unit, location,
 * identifier status and block reason are stored as plain ids, so each needs its own query.
 * TokenAssignment and TokenReplacement refer to tokens by id from their own tables.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using AeosDatabase.Entities.Identifiers;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AeosDatabase.Entities.Tokens;

/// <summary>
/// Represents the number sent to the card readers.
/// </summary>
/// <remarks>This is your "digital ID".</remarks>
[Table("token", Schema = "dbo")]
public sealed class Token : IAeosEntity
{
    [Key]
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }
 
    [Required]
    [Column("class", TypeName = "int")]
    public int TokenClass { get; set; }
 
    /// <summary>
    /// The badge number is held twice, as text here and as a bigint below. The class does not
    /// derive one from the other, so each must be set on its own.
    /// </summary>
    [Column("badgenumber", TypeName = "varchar(32)")]
    [MaxLength(32)]
    public string? BadgeNumber { get; set; }

    [Column("badgenumbernumeric", TypeName = "bigint")]
    public long? BadgeNumberNumeric { get; set; }
 
    [Column("badgelabel", TypeName = "varchar(32)")]
    [MaxLength(32)]
    public string? BadgeLabel { get; set; }

    [Column("thirdpartylabel", TypeName = "varchar(32)")]
    [MaxLength(32)]
    public string? ThirdPartyLabel { get; set; }

    /// <summary>
    /// Block state is spread over this id, DateBlocked and IsBlocked, and nothing in the class ties
    /// them together. Changing one leaves the others unchanged.
    /// </summary>
    [Column("reasonblocked", TypeName = "bigint")]
    public long? ReasonBlocked { get; set; }

    [Column("dateblocked", TypeName = "datetime")]
    public DateTime? DateBlocked { get; set; }
 
    [Column("identifiertype_objectid", TypeName = "bigint")]
    public long? IdentifierTypeId { get; set; }

    /// <summary>
    /// Navigation for IdentifierTypeId. It stays null until loaded, for example with Include, and
    /// because the id is nullable a token can exist without a type.
    /// </summary>
    [ForeignKey("IdentifierTypeId")]
    public IdentifierType? IdentifierType { get; set; }
 
    [Column("unitobjectid", TypeName = "bigint")]
    public long? UnitId { get; set; }
 
    [Column("locationobjectid", TypeName = "bigint")]
    public long? LocationId { get; set; }
 
    [Column("identifierstatusobjectid", TypeName = "bigint")]
    public long? IdentifierStatusId { get; set; }
 
    [Column("remarks", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Remarks { get; set; }
 
    [Required]
    [Column("status", TypeName = "int")]
    public int Status { get; set; }
 
    [Column("encodedate", TypeName = "datetime")]
    public DateTime? EncodeDate { get; set; }
 
    [Column("externalid", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? ExternalId { get; set; }
 
    [Column("authenticationkey", TypeName = "varchar(100)")]
    [MaxLength(100)]
    public string? AuthenticationKey { get; set; }
 
    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }
 
    [Required]
    [Column("blocked", TypeName = "bit")]
    public bool IsBlocked { get; set; }
 
    [Column("removaldate", TypeName = "datetime")]
    public DateTime? RemovalDate { get; set; }
}
