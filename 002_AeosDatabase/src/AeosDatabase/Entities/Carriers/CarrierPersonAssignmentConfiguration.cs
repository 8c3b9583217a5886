/*
 * Pairs CarrierPersonAssignment.Carrier with Carrier.CarrierAssignments, so EF knows which of the
 * two Carrier references that list mirrors.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using AeosDatabase.Entities.Carriers;

namespace AeosDatabase.Entities.Carriers;

internal sealed class CarrierPersonAssignmentConfiguration : IEntityTypeConfiguration<CarrierPersonAssignment>
{
    public void Configure(EntityTypeBuilder<CarrierPersonAssignment> builder)
    {
        builder.HasOne(p => p.Carrier).WithMany(p => p.CarrierAssignments);
    }
}
