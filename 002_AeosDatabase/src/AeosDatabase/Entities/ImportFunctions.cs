/*
 * Holds the integer codes for the IMPORT_EXPORT functions, one named constant per carrier
 * operation, for callers to pass or compare as plain numbers.
 */
namespace AeosDatabase.Entities;

/// <summary>
/// Constant values for IMPORT_EXPORT functions
/// </summary>
public static class ImportFunctions
{
    #pragma warning disable IDE1006
    /// <summary>
    /// The codes run from 1 to 10 with no gaps or repeats.
    /// </summary>
    public const int INS_CARRIER = 1;
    public const int UPD_CARRIER = 2;
    public const int DEL_CARRIER = 3;
    public const int WITHDRAW_IDENTIFIER = 4;
    public const int INS_OR_UPD_CARRIER = 5;
    public const int TOGGLE_CARRIER_BLOCKED = 6;
    public const int UPD_CARRIER_WO_TEMPLATE = 7;
    public const int INS_OR_UPD_CARRIER_WO_TEMPLATE = 8;
    public const int INS_OR_UPD_CARRIER_WO_EMPTY_FIELDS = 9;
    public const int INS_OR_UPD_CARRIER_WO_EMPTY_FIELDS_OR_TEMPLATE = 10;
    #pragma warning restore IDE1006
}
