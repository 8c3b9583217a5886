/*
 * Maps dbo.carrier_foureyesapprover, linking a visitor carrier id to an optional approver id, with
 * a short approval type text and an optional numeric approver type.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier 4 eyes approver.
/// </summary>
[Table("carrier_foureyesapprover", Schema = "dbo")]
public sealed class CarrierFourEyesApprover : IAeosEntity
{
    /// <summary>
    /// There is no [Key] attribute here, but EF Core's naming convention still takes a property
    /// called Id as the primary key.
    /// </summary>
    [Required]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Column("approvaltype", TypeName = "varchar(7)")]
    [MaxLength(7)]
    public string? ApprovalType { get; set; }

    [Required]
    [Column("visitorobjectid", TypeName = "bigint")]
    public long VisitorId { get; set; }

    [Column("approverobjectid", TypeName = "bigint")]
    public long? ApproverId { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Column("approvertype", TypeName = "int")]
    public int? ApproverType { get; set; }
}
