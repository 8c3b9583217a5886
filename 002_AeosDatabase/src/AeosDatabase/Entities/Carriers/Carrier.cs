/*
 * Maps one row of dbo.carrier for Entity Framework Core. One wide entity holds the generic carrier
 * fields, the person fields and the vehicle fields side by side, and each field is annotated with
 * its column name and SQL type. Five flags that live in varchar(1) columns get their conversion in
 * CarrierConfiguration, while FourEyesEnabled maps to a bit column directly. Related rows are
 * reached through the navigation lists, which CarrierPersonAssignmentConfiguration and
 * CarrierPictureConfiguration pair with their back references.
 */
using AeosDatabase.Entities.FreeFields;
using AeosDatabase.Entities.Tokens;
using AeosDatabase.Entities.Units;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Entity representation of a carrier.
/// </summary>
[Table("carrier", Schema = "dbo")]
public sealed class Carrier : IAeosEntity
{
    #region Identification properties

    /// <summary>
    /// Primary key taken from objectid; child rows such as pictures, person assignments and
    /// properties refer back to a carrier through this value in their CarrierId.
    /// </summary>
    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("networkid", TypeName = "int")]
    public int NetworkId { get; set; }
    
    #endregion

    #region Carrier properties

    /// <summary>
    /// Name of the carrier type.
    /// </summary>
    [Column("ctype", TypeName = "varchar(10)")]
    [MaxLength(10)]
    public string? CarrierTypeName { get; set; }

    /// <summary>
    /// CarrierType is a required int kept apart from the optional ten-character CarrierTypeName;
    /// the two are stored independently and neither is derived from the other here.
    /// </summary>
    [Required]
    [Column("carriertype", TypeName = "int")]
    public int CarrierType { get; set; }

    [Required]
    [Column("profileobjectid", TypeName = "bigint")]
    public long ProfileId { get; set; }

    /// <summary>
    /// Arrival, leave and the extra from/to pair are nullable datetime columns, so a database NULL
    /// reads back as null rather than as DateTime.MinValue.
    /// </summary>
    [Column("arrivaldatetime", TypeName = "datetime")]
    public DateTime? ArrivalDateTime { get; set; }

    [Column("leavedatetime", TypeName = "datetime")]
    public DateTime? LeaveDateTime { get; set; }

    [Column("extrafromdatetime", TypeName = "datetime")]
    public DateTime? ExtraFromDateTime { get; set; }

    [Column("extratodatetime", TypeName = "datetime")]
    public DateTime? ExtraToDateTime { get; set; }

    /// <summary>
    /// Nullable counters: a NULL column stays null instead of becoming zero, so callers must handle
    /// both cases.
    /// </summary>
    [Column("presencetime", TypeName = "int")]
    public int? PresenceTime { get; set; }

    [Column("nrmovements", TypeName = "int")]
    public int? NrMovements { get; set; }

    [Column("unitobjectid", TypeName = "bigint")]
    public long? UnitId { get; set; }

    /// <summary>
    /// Declared bool but stored as one character in a varchar(1) column; the conversion is
    /// registered in CarrierConfiguration, so any new flag of this kind needs a matching line
    /// there.
    /// </summary>
    [Required]
    [Column("useinbiofilter", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool UseInBioFilter { get; set; }

    [Required]
    [Column("transient", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool IsTransient { get; set; }

    [Required]
    [Column("isreadonly", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool IsReadonly { get; set; }

    [Column("externalid", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? ExternalId { get; set; }

    #endregion

    #region Technical properties

    [Column("creationdate", TypeName = "datetime")]
    public DateTime? CreationDate { get; set; }

    [Column("modificationdate", TypeName = "datetime")]
    public DateTime? ModificationDate { get; set; }

    [Column("removaldate", TypeName = "datetime")]
    public DateTime? RemovalDate { get; set; }

    /// <summary>
    /// RemovalStatus is always stored while RemovalDate may be null; nothing in this entity ties
    /// the two together.
    /// </summary>
    [Required]
    [Column("removalstatus", TypeName = "int")]
    public int RemovalStatus { get; set; }

    #endregion

    #region Person properties

    /// <summary>
    /// Person fields share the row with vehicle fields, and either group may be null for a given
    /// carrier; each MaxLength mirrors its varchar size, e.g. 50 for LastName.
    /// </summary>
    [Column("title", TypeName = "varchar(40)")]
    [MaxLength(40)]
    public string? Title { get; set; }

    [Column("initials", TypeName = "varchar(40)")]
    [MaxLength(40)]
    public string? Initials { get; set; }

    [Column("middlename", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string? MiddleName { get; set; }

    [Column("lastname", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? LastName { get; set; }

    [Column("email", TypeName = "varchar(128)")]
    [MaxLength(128)]
    public string? MailAddress { get; set; }

    [Column("gender", TypeName = "int")]
    public int? Gender { get; set; }

    [Column("personnelnr", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? PersonnelNr { get; set; }

    [Column("phonenumber", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string? PhoneNumber { get; set; }

    [Column("mobilephonenumber", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string? MobilePhoneNumber { get; set; }

    /// <summary>
    /// Another varchar(1) flag converted through CarrierConfiguration, like CanBeGuard below.
    /// </summary>
    [Required]
    [Column("canbeuser", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool CanBeUser { get; set; }

    [Required]
    [Column("canbeguard", TypeName = "varchar(1)")]
    [MaxLength(1)]
    public bool CanBeGuard { get; set; }

    [Column("language", TypeName = "varchar(12)")]
    [MaxLength(12)]
    public string? Language { get; set; }

    [Column("unit", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Unit { get; set; }

    [Column("company", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? Company { get; set; }

    [Column("permitfromdatetime", TypeName = "datetime")]
    public DateTime? PermitFromDateTime { get; set; }

    [Column("permituntildatetime", TypeName = "datetime")]
    public DateTime? PermitUntilDateTime { get; set; }

    #endregion

    #region Vehicle properties

    /// <summary>
    /// Vendor and owner ids are plain nullable longs with no navigation property, so the related
    /// rows must be looked up separately.
    /// </summary>
    [Column("vendorobjectid", TypeName = "bigint")]
    public long? VendorId { get; set; }

    [Column("ownerobjectid", TypeName = "bigint")]
    public long? CarOwnerId { get; set; }

    [Column("identification", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? CarIdentification { get; set; }

    [Column("licencenumber", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? CarLicenceNumber { get; set; }

    [Column("weight", TypeName = "int")]
    public int? CarWeight { get; set; }

    [Column("carnumber", TypeName = "varchar(25)")]
    [MaxLength(25)]
    public string? CarNumber { get; set; }

    [Column("departmentobjectid", TypeName = "bigint")]
    public long? DepartmentId { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    /// <summary>
    /// A bit column, so this flag maps straight to bool and is not listed in CarrierConfiguration.
    /// </summary>
    [Required]
    [Column("foureyesenabled", TypeName = "bit")]
    public bool FourEyesEnabled { get; set; }

    #endregion

    #region Navigation properties

    /// <summary>
    /// Resolved through DepartmentId; it is null when DepartmentId is null or when the query did
    /// not load it.
    /// </summary>
    [ForeignKey(nameof(DepartmentId))]
    public Department? Department { get; set; }

    /// <summary>
    /// Lists start empty so code can iterate or add without null checks, but an empty list after a
    /// query that did not load it does not show that no rows exist.
    /// </summary>
    public List<FreeFieldAssignment> FreeFieldAssignments { get; set; } = [];
    public List<TokenAssignment> TokenAssignments { get; set; } = [];
    /// <summary>
    /// Paired with CarrierPersonAssignment.Carrier, not RelatedCarrier, so assignments where this
    /// carrier is the related party do not appear here.
    /// </summary>
    public List<CarrierPersonAssignment> CarrierAssignments { get; set; } = [];
    public List<CarrierPicture> CarrierPictures { get; set; } = [];

    #endregion
}
