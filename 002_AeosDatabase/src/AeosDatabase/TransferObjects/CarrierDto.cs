/*
 * Flat transfer shape for a carrier record. The copying constructor lifts the entity's scalar
 * columns and its department's name. It leaves badge number, picture, contact person and
 * free-field values at their defaults for a caller to fill. The empty constructor leaves every
 * property at its default, so an instance can be built with an object initializer.
 */
using AeosDatabase.Entities.Carriers;

namespace AeosDatabase.TransferObjects;

public sealed class CarrierDto
{
    public CarrierDto() { }

    /// <summary>
    /// A null carrier throws on the first read. Nothing here loads related data, so every value
    /// reflects only what the entity already holds when it is passed in. Unit is copied both as its
    /// id and as its text.
    /// </summary>
    public CarrierDto(Carrier carrier)
    {
        Id = carrier.Id;
        CarrierType = carrier.CarrierType;
        CarrierTypeName = carrier.CarrierTypeName;
        NetworkId = carrier.NetworkId;
        ProfileId = carrier.ProfileId;
        ArrivalDateTime = carrier.ArrivalDateTime;
        LeaveDateTime = carrier.LeaveDateTime;
        ExtraFromDateTime = carrier.ExtraFromDateTime;
        ExtraToDateTime = carrier.ExtraToDateTime;
        PresenceTime = carrier.PresenceTime;
        NrMovements = carrier.NrMovements;
        UnitId = carrier.UnitId;
        Unit = carrier.Unit;
        UseInBioFilter = carrier.UseInBioFilter;
        IsTransient = carrier.IsTransient;
        IsReadonly = carrier.IsReadonly;
        ExternalId = carrier.ExternalId;
        CreationDate = carrier.CreationDate;
        ModificationDate = carrier.ModificationDate;
        RemovalDate = carrier.RemovalDate;
        RemovalStatus = carrier.RemovalStatus;
        Title = carrier.Title;
        Initials = carrier.Initials;
        MiddleName = carrier.MiddleName;
        LastName = carrier.LastName;
        MailAddress = carrier.MailAddress;
        Gender = carrier.Gender;
        PersonnelNr = carrier.PersonnelNr;
        PhoneNumber = carrier.PhoneNumber;
        MobilePhoneNumber = carrier.MobilePhoneNumber;
        CanBeUser = carrier.CanBeUser;
        CanBeGuard = carrier.CanBeGuard;
        Language = carrier.Language;
        Company = carrier.Company;
        PermitFromDateTime = carrier.PermitFromDateTime;
        PermitUntilDateTime = carrier.PermitUntilDateTime;
        VendorId = carrier.VendorId;
        CarNumber = carrier.CarNumber;
        CarWeight = carrier.CarWeight;
        CarLicenceNumber = carrier.CarLicenceNumber;
        CarIdentification = carrier.CarIdentification;
        CarOwnerId = carrier.CarOwnerId;
        DepartmentId = carrier.DepartmentId;
        // This is null when the carrier has no Department loaded or assigned, even if DepartmentId
        // is set.
        DepartmentName = carrier.Department?.Name;
    }

    public long Id { get; set; }
    public int NetworkId { get; set; }
    public string CarrierTypeName { get; set; }
    public int CarrierType { get; set; }
    public long ProfileId { get; set; }
    public DateTime? ArrivalDateTime { get; set; }
    public DateTime? LeaveDateTime { get; set; }
    public DateTime? ExtraFromDateTime { get; set; }
    public DateTime? ExtraToDateTime { get; set; }
    public int? PresenceTime { get; set; }
    public int? NrMovements { get; set; }
    public long? UnitId { get; set; }
    public bool UseInBioFilter { get; set; }
    public bool IsTransient { get; set; }
    public bool IsReadonly { get; set; }
    public string ExternalId { get; set; }
    public DateTime? CreationDate { get; set; }
    public DateTime? ModificationDate { get; set; }
    public DateTime? RemovalDate { get; set; }
    public int RemovalStatus { get; set; }
    public string Title { get; set; }
    public string Initials { get; set; }
    public string MiddleName { get; set; }
    public string LastName { get; set; }
    public string MailAddress { get; set; }
    public int? Gender { get; set; }
    public string PersonnelNr { get; set; }
    public string PhoneNumber { get; set; }
    public string MobilePhoneNumber { get; set; }
    public bool CanBeUser { get; set; }
    public bool CanBeGuard { get; set; }
    public string Language { get; set; }
    public string Unit { get; set; }
    public string Company { get; set; }
    public DateTime? PermitFromDateTime { get; set; }
    public DateTime? PermitUntilDateTime { get; set; }
    public long? VendorId { get; set; }
    public long? CarOwnerId { get; set; }
    public string CarIdentification { get; set; }
    public string CarLicenceNumber { get; set; }
    public int? CarWeight { get; set; }
    public string CarNumber { get; set; }
    public long? DepartmentId { get; set; }
    public string DepartmentName { get; set; }
    
    /// <summary>
    /// Starts as an empty string rather than null, so a carrier with no badge still gives a usable
    /// value.
    /// </summary>
    public string BadgeNumber { get; set; } = "";
    
    /// <summary>
    /// Raw image bytes; null unless a caller assigns them.
    /// </summary>
    public byte[] Picture { get; set; }
    
    /// <summary>
    /// Another DTO of the same type, so contact persons can nest. The constructor never sets it.
    /// </summary>
    public CarrierDto ContactPerson { get; set; }
    
    /// <summary>
    /// Starts empty rather than null, so callers can add entries at once. Keys and values are plain
    /// text.
    /// </summary>
    public Dictionary<string, string> FreeFieldValues { get; set; } = new ();

}
