namespace AeosDatabase;

/// <summary>
/// Class for holding global or common values
/// </summary>
public static class Const
{
    // Supported AEOS version, may be different to the actual version, but is the one that has been tested with
    public const string SUPPORTED_VERSION = "2024.2";

    // Carrier type constants
    //
    //                                   //               DB numeric id:
    public const int CT_UNDEFINED = 0;  // Card                 0
    public const int CT_EMPLOYEE = 1;   // Employee             1
    public const int CT_VISITOR = 2;    // Visitor              2
    /// <summary>
    /// Values are the stored database ids, also used for CarrierReplacement source and destination
    /// types. Hence contractor is 5, car is 4, and 3 is unused, so none may be renumbered.
    /// </summary>
    public const int CT_CONTRACTOR = 5; // Contractor           5
    public const int CT_CAR = 4;        // Car/Vehicle          4

    // Gender constants
    public const int GENDER_UNDEFINED = 0;
    public const int GENDER_MALE = 1;
    public const int GENDER_FEMALE = 2;

    // External key for aeos version
    public const string SP_AEOS_VERSION = "aeos_version";
    public const string SP_UNITS_ENABLED = "Units";
}
