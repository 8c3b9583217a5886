using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities.Carriers;

/// <summary>
/// Represents a carrier trace
/// Table: dbo.carriertrace
/// </summary>
[Table("carriertrace", Schema = "dbo")]
public sealed class CarrierTrace : IAeosEntity
{
    /// <summary>
    /// Database generated carrier id, same as dbo.carrier
    /// Column: carrierobjectid, value: bigint
    /// </summary>
    [Required][Key]
    [Column("carrierobjectid", TypeName = "bigint")]
    public long CarrierId { get; set; }
    /// <summary>
    /// Entrance last used with this carrier card
    /// Column: lastusedentrance, value: bigint
    /// </summary>
    [Column("lastusedentrance", TypeName = "bigint")]
    public long? LastUsedEntrance { get; set; }
    /// <summary>
    /// Entrance last denied with this carrier card
    /// Column: lastdeniedentrance, value: bigint
    /// </summary>
    [Column("lastdeniedentrance", TypeName = "bigint")]
    public long? LastDeniedEntrance { get; set; }
    /// <summary>
    /// When was the entrance denied
    /// Column: deniedentrancedate, value: datetime
    /// </summary>
    [Column("deniedentrancedate", TypeName = "datetime")]
    public DateTime? DeniedEntranceDate { get; set; }
    /// <summary>
    /// Database id of last used updater
    /// Column: lastusedupdater, value: bigint
    /// </summary>
    [Column("lastusedupdater", TypeName = "bigint")]
    public long? LastUsedUpdater { get; set; }
    /// <summary>
    /// When was last time the card was used with an updater
    /// Column: usedupdaterdate, value: datetime
    /// </summary>
    [Column("usedupdaterdate", TypeName = "datetime")]
    public DateTime? UsedUpdaterDate { get; set; }
    /// <summary>
    /// When did we last see this badge in any reader
    /// Column: lasttimeseen, value: datetime
    /// </summary>
    [Column("lasttimeseen", TypeName = "datetime")]
    public DateTime? LastTimeSeen { get; set; }
}
