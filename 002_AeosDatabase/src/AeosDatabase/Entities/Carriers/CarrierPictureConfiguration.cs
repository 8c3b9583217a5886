/*
 * Pairs CarrierPicture.Carrier with Carrier.CarrierPictures, so both navigations describe one
 * relationship keyed by CarrierId.
 */
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.EntityFrameworkCore;
using AeosDatabase.Entities.Carriers;

namespace AeosDatabase.Entities.Carriers;

internal sealed class CarrierPictureConfiguration : IEntityTypeConfiguration<CarrierPicture>
{
    public void Configure(EntityTypeBuilder<CarrierPicture> builder)
    {
        builder.HasOne(p => p.Carrier).WithMany(p => p.CarrierPictures);
    }
}
