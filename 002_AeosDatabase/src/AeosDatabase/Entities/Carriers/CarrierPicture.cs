/*
 * Maps dbo.picture, storing a carrier's image bytes, a numeric picture type, an optional thumbnail
 * and change dates. By EF Core naming convention, CarrierId serves as the foreign key for the
 * Carrier navigation. CarrierPictureConfiguration links that navigation to
 * Carrier.CarrierPictures.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier picture.
/// </summary>
[Table("picture", Schema = "dbo")]
public sealed class CarrierPicture : IAeosEntity
{
    #region Identification properties

    [Required, Key]
    [Column("objectid", TypeName = "bigint")]
    public long Id { get; set; }

    [Required]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }

    #endregion

    #region Picture properties

    /// <summary>
    /// Starts as an empty array so the required byte array is never null on a new instance; if left
    /// unset, it is saved as zero bytes.
    /// </summary>
    [Required]
    [Column("picture", TypeName = "varbinary")]
    public byte[] Picture { get; set; } = [];

    [Required]
    [Column("picturetype", TypeName = "int")]
    public int PictureType { get; set; }

    [Column("lastchanged", TypeName = "datetime")]
    public DateTime? LastChanged { get; set; }

    #endregion

    #region Technical properties

    /// <summary>
    /// Required and non-nullable, unlike Carrier.CreationDate, so an unset value is saved as
    /// DateTime's default.
    /// </summary>
    [Required]
    [Column("creationdate", TypeName = "datetime")]
    public DateTime CreationDate { get; set; }

    [Column("uniqueid", TypeName = "varchar(36)")]
    [MaxLength(36)]
    public string? UniqueId { get; set; }

    [Column("thumbnail", TypeName = "varbinary")]
    public byte[]? Thumbnail { get; set; }
    #endregion

    public Carrier? Carrier { get; set; }
}
