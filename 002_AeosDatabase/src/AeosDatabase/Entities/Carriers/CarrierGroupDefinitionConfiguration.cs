/*
 * Tells EF Core to store AllowMultipleGroupAssignments through the shared bool-to-character
 * converter, matching its varchar(1) column.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;

namespace AeosDatabase.Entities.Carriers;

internal sealed class CarrierGroupDefinitionConfiguration : IEntityTypeConfiguration<CarrierGroupDefinition>
{
    public void Configure(EntityTypeBuilder<CarrierGroupDefinition> builder)
    {
        builder.Property(p => p.AllowMultipleGroupAssignments).HasConversion<string>(Helpers.BoolToCharConverter);
    }
}
