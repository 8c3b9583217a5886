/*
 * Registers with EF Core the bool-to-character conversion for the five Carrier flags that are
 * stored in varchar(1) columns.
 */
using AeosDatabase.Entities.Carriers;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata.Builders;

namespace AeosDatabase.Entities.Carriers;

internal sealed class CarrierConfiguration : IEntityTypeConfiguration<Carrier>
{
    /// <summary>
    /// Each line hands Helpers.BoolToCharConverter to HasConversion&lt;string&gt;, so the bool is
    /// written and read as a string; FourEyesEnabled is not listed because its column is bit.
    /// </summary>
    public void Configure(EntityTypeBuilder<Carrier> builder)
    {
        builder.Property(p => p.CanBeGuard).HasConversion<string>(Helpers.BoolToCharConverter);
        builder.Property(p => p.CanBeUser).HasConversion<string>(Helpers.BoolToCharConverter);
        builder.Property(p => p.IsReadonly).HasConversion<string>(Helpers.BoolToCharConverter);
        builder.Property(p => p.IsTransient).HasConversion<string>(Helpers.BoolToCharConverter);
        builder.Property(p => p.UseInBioFilter).HasConversion<string>(Helpers.BoolToCharConverter);
    }
}
