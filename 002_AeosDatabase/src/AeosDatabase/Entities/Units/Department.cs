/*
 * Maps one row of the dbo.department table, keyed by the bigint objectid column, with optional
 * name, description, removal date, unit reference and unique id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Units;

/// <summary>
/// Department information (AEOS_DEPARTMENT)
/// </summary>
[Table("department", Schema = "dbo")]
public sealed class Department : IAeosEntity
{
	[Required][Key][Column("objectid", TypeName = "bigint")] public long Id { get; set; }
	[Column("name", TypeName = "varchar(50)")][MaxLength(50)] public string? Name { get; set; }
	[Column("removaldate", TypeName = "datetime")] public DateTime? RemovalDate { get; set; }
	/// <summary>
	/// A nullable bigint, the same type as Unit.Id. No foreign-key attribute or navigation property
	/// links the two here, so any join must be written explicitly.
	/// </summary>
	[Column("unitobjectid", TypeName = "bigint")] public long? UnitObjectId { get; set; }
	[Column("description", TypeName = "varchar(50)")][MaxLength(50)] public string? Description { get; set; }
	[Column("uniqueid", TypeName = "varchar(36)")][MaxLength(36)] public string? Uniqueid { get; set; }
}
