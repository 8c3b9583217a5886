/*
 * Maps dbo.freefielddefinition to an EF Core entity and supplies a configuration class for its
 * flag columns. Each definition points to one FreeFieldCategory through CategoryId. It may also
 * point to another definition through ParentFieldId, so definitions can form parent chains. Every
 * bool property sits on an int column, and the configuration class attaches the same converter
 * from Helpers to each of them. EF Core runs Configure when this configuration is applied to the
 * model builder.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AeosDatabase.Entities.FreeFields;

[Table("freefielddefinition", Schema = "dbo")]
public sealed class FreeFieldDefinition : IAeosEntity
{
    [Required]
    [Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("categoryobjectid", TypeName = "bigint")]
    public long CategoryId { get; set; }

    /// <summary>
    /// Navigation for CategoryId. The key column is required, but this reference stays null until
    /// the category is loaded with the definition.
    /// </summary>
    [ForeignKey(nameof(CategoryId))]
    public FreeFieldCategory? Category { get; set; }

    /// <summary>
    /// Null for a definition with no parent; otherwise it holds the objectid of another row in this
    /// same table.
    /// </summary>
    [Column("parentfieldobjectid", TypeName = "bigint")]
    public long? ParentFieldId { get; set; }

    /// <summary>
    /// Self-referencing navigation over ParentFieldId, which lets a definition reach its parent
    /// definition.
    /// </summary>
    [ForeignKey(nameof(ParentFieldId))]
    public FreeFieldDefinition? ParentFieldDefinition { get; set; }

    [Required]
    [Column("freefieldtype", TypeName = "int")]
    public int FreeFieldType { get; set; }

    [Required]
    [Column("sequencenumber", TypeName = "int")]
    public int SequenceNumber { get; set; }

    /// <summary>
    /// The column is an int but the property is a bool. The conversion in the configuration class
    /// below bridges the two, as it does for every flag property here.
    /// </summary>
    [Required]
    [Column("iscapfield", TypeName = "int")]
    public bool IsCapField { get; set; }

    [Column("memofield", TypeName = "int")]
    public bool IsMemoField { get; set; }

    [Required]
    [Column("usageinauth", TypeName = "int")]
    public bool UsageInAuth { get; set; }

    [Column("readonly", TypeName = "int")]
    public bool IsReadonly { get; set; }

    [Column("required", TypeName = "int")]
    public bool IsRequired { get; set; }

    [Column("useinsearch", TypeName = "int")]
    public bool UseInSearch { get; set; }

    [Column("useinsearchresult", TypeName = "int")]
    public bool UseInSearchResult { get; set; }

    [Column("useinlookup", TypeName = "int")]
    public bool UseInLookup { get; set; }

    [Column("checkforduplicate", TypeName = "int")]
    public bool CheckForDuplicate { get; set; }

    [Column("checkforblacklist", TypeName = "int")]
    public bool CheckForBlacklist { get; set; }

    [Column("lookuptable", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? LookupTable { get; set; }

    [Column("lookupcolumn", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? LookupColumn { get; set; }

    [Column("defaultvalue", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string? DefaultValue { get; set; }

    [Required]
    [Column("length", TypeName = "int")]
    public int Length { get; set; }

    [Column("uniquefield", TypeName = "int")]
    public bool IsUniqueField { get; set; }

    [Column("columnnumber", TypeName = "int")]
    public int? ColumnNumber { get; set; }

    [Column("includeinreplicate", TypeName = "int")]
    public bool IncludeInReplicate { get; set; }

    /// <summary>
    /// Stored as varchar(36), the same width as the uniqueid columns, rather than as a bigint
    /// objectid; no navigation is declared for it.
    /// </summary>
    [Column("validator", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? Validator { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Column("filtertype", TypeName = "int")]
    public int? FilterType { get; set; }

    [Column("usesearchrange", TypeName = "int")]
    public bool UseSearchRange { get; set; }

    [Required]
    [Column("name", TypeName = "varchar(50)")]
    [MaxLength(50)]
    public string Name { get; set; } = "";
}

/// <summary>
/// Holds the Fluent API part of the mapping that the attributes do not express: value conversion
/// for the flag properties.
/// </summary>
internal sealed class FreeFieldDefinitionConfiguration : IEntityTypeConfiguration<FreeFieldDefinition>
{
    public void Configure(EntityTypeBuilder<FreeFieldDefinition> builder)
    {
        // All thirteen bool properties get the same converter. A new bool property on an int
        // column needs its own line here, or EF Core maps it without this conversion.
        builder.Property(p => p.UseSearchRange).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IncludeInReplicate).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.UseInLookup).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.CheckForBlacklist).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IsReadonly).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IsRequired).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IsCapField).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IsMemoField).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.UseInSearch).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.UseInSearchResult).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.IsUniqueField).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.CheckForDuplicate).HasConversion(Helpers.BoolToNullableIntConverter);
        builder.Property(p => p.UsageInAuth).HasConversion(Helpers.BoolToNullableIntConverter);
    }
}
