/*
 * Maps one row of the dbo.unit table, keyed by the bigint objectid column, with optional location,
 * removal date and unique id.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Units;

/// <summary>
/// Unit (main building).
/// </summary>
[Table("unit", Schema = "dbo")]
public sealed class Unit : IAeosEntity
{
	[Required][Key][Column("objectid", TypeName = "bigint")] public long Id { get; set; }
	[Column("location", TypeName = "varchar(50)")][MaxLength(50)] public string? Location { get; set; }
	[Column("removaldate", TypeName = "datetime")] public DateTime? RemovalDate { get; set; }
	[Column("uniqueid", TypeName = "varchar(36)")][MaxLength(36)] public string? UniqueId { get; set; }
	/// <summary>
	/// Name is the only required text column here; the initializer keeps this non-nullable property
	/// from being null before a value is loaded or assigned.
	/// </summary>
	[Required][Column("name", TypeName = "varchar(50)")][MaxLength(50)] public string Name { get; set; } = "";
}
