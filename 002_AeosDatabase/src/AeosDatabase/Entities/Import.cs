/*
 * Maps one row of the dbo.import table onto an entity through data-annotation attributes. Each
 * property binds to the column named in its Column attribute, with the SQL type given there and,
 * for strings, a matching MaxLength limit. A row combines an import function code, person and
 * carrier details, badge, authorization, locker and visitor data, and the processing result in
 * Status, Timestamp and Errorcode. GetImportErrorMessage reads only Errorcode and turns it into
 * readable text; it treats a null code as a row that has not been processed yet.
 */
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace AeosDatabase.Entities;

/// <summary>
/// Import data (AEOS_IMPORT)
/// </summary>
[Table("import", Schema = "dbo")]
public sealed class Import
{
	/// <summary>
	/// Int primary key of the import table. It is a 32-bit int, unlike the bigint objectid keys of
	/// the unit and department entities.
	/// </summary>
	[Required][Key][Column("id", TypeName = "int")] public int Id { get; set; }
	/// <summary>
	/// Non-nullable int, so every row carries a function value; the error text for code "1" reports
	/// an unknown import function.
	/// </summary>
	[Required][Column("import_function", TypeName = "int")] public int Function { get; set; }
	[Column("carriertype", TypeName = "int")] public int? CarrierType { get; set; }
	[Column("lastname", TypeName = "varchar(50)")][MaxLength(50)] public string? LastName { get; set; }
	[Column("initials", TypeName = "varchar(40)")][MaxLength(40)] public string? Initials { get; set; }
	[Column("middlename", TypeName = "varchar(25)")][MaxLength(25)] public string? MiddleName { get; set; }
	/// <summary>
	/// Gender, like the other int? type and flag columns in this class, is stored as a plain
	/// nullable number with no enum mapping; the error text for code "3" reports an unknown gender
	/// type.
	/// </summary>
	[Column("gender", TypeName = "int")] public int? Gender { get; set; }
	[Column("title", TypeName = "varchar(40)")][MaxLength(40)] public string? Title { get; set; }
	[Column("personnelnr", TypeName = "varchar(50)")][MaxLength(50)] public string? PersonnelNr { get; set; }
	[Column("departmentname", TypeName = "varchar(50)")][MaxLength(50)] public string? DepartmentName { get; set; }
	[Column("company", TypeName = "varchar(50)")][MaxLength(50)] public string? Company { get; set; }
	[Column("identification", TypeName = "varchar(50)")][MaxLength(50)] public string? Identification { get; set; }
	[Column("weight", TypeName = "int")] public int? Weight { get; set; }
	[Column("licensenumber", TypeName = "varchar(50)")][MaxLength(50)] public string? LicenseNumber { get; set; }
	[Column("carnumber", TypeName = "varchar(25)")][MaxLength(25)] public string? CarNumber { get; set; }
	/// <summary>
	/// Holds a personnel number, with the same 50-character limit as PersonnelNr,
	/// ContactPersonPersonnelNr and ApproverPersonnelNr.
	/// </summary>
	[Column("owner_personnelnr", TypeName = "varchar(50)")][MaxLength(50)] public string? OwnerPersonnelNr { get; set; }
	[Column("unit", TypeName = "varchar(50)")][MaxLength(50)] public string? Unit { get; set; }
	[Column("phonenumber", TypeName = "varchar(25)")][MaxLength(25)] public string? PhoneNumber { get; set; }
	/// <summary>
	/// Arrival and leave times are nullable datetimes. The messages for codes "26", "27" and "34"
	/// describe an arrival after the leave date, a missing leave date and an empty arrival time.
	/// </summary>
	[Column("arrivaldatetime", TypeName = "datetime")] public DateTime? ArrivalDateTime { get; set; }
	[Column("leavedatetime", TypeName = "datetime")] public DateTime? LeaveDateTime { get; set; }
	[Column("contactperson_personnelnr", TypeName = "varchar(50)")][MaxLength(50)] public string? ContactPersonPersonnelNr { get; set; }
	/// <summary>
	/// FreeFieldId and FreeFieldData share a 2000-character limit and are read together. The
	/// messages for codes "41" to "46" name both fields, and code "49" reports a mismatch between
	/// the number of ids and data values.
	/// </summary>
	[Column("freefieldid", TypeName = "varchar(2000)")][MaxLength(2000)] public string? FreeFieldId { get; set; }
	[Column("freefielddata", TypeName = "varchar(2000)")][MaxLength(2000)] public string? FreeFieldData { get; set; }
	[Column("vendor_code", TypeName = "varchar(50)")][MaxLength(50)] public string? VendorCode { get; set; }
	/// <summary>
	/// The property name differs from the picture_file column, so raw SQL and column-based queries
	/// must use the Column attribute name, not the property name.
	/// </summary>
	[Column("picture_file", TypeName = "varchar(100)")][MaxLength(100)] public string? PictureFilePath { get; set; }
	[Column("badgetype", TypeName = "varchar(25)")][MaxLength(25)] public string? BadgeType { get; set; }
	/// <summary>
	/// Badge numbers allow 32 characters, the same limit as TemporaryBadgeNumber and
	/// ExternalBadgeNumber, while badge type names allow 25.
	/// </summary>
	[Column("badgenumber", TypeName = "varchar(32)")][MaxLength(32)] public string? BadgeNumber { get; set; }
	[Column("blocked", TypeName = "int")] public int? Blocked { get; set; }
	[Column("temporarybadgetype", TypeName = "varchar(25)")][MaxLength(25)] public string? TemporaryBadgeType { get; set; }
	[Column("temporarybadgenumber", TypeName = "varchar(32)")][MaxLength(32)] public string? TemporaryBadgeNumber { get; set; }
	[Column("verifiertype", TypeName = "int")] public int? VerifierType { get; set; }
	[Column("verifierid", TypeName = "varchar(40)")][MaxLength(40)] public string? VerifierId { get; set; }
	[Column("accessduringholidays", TypeName = "int")] public int? AccessDuringHolidays { get; set; }
	[Column("template", TypeName = "varchar(150)")][MaxLength(150)] public string? Template { get; set; }
	[Column("entrancename", TypeName = "varchar(150)")][MaxLength(150)] public string? EntranceName { get; set; }
	[Column("entrancegroupname", TypeName = "varchar(150)")][MaxLength(150)] public string? EntranceGroupName { get; set; }
	[Column("datetimeschedulename", TypeName = "varchar(50)")][MaxLength(50)] public string? DateTimeScheduleName { get; set; }
	/// <summary>
	/// ValidFrom and ValidTo are nullable, and this class does not check their order; code "65"
	/// reports a missing valid-from value.
	/// </summary>
	[Column("validfrom", TypeName = "datetime")] public DateTime? ValidFrom { get; set; }
	[Column("validto", TypeName = "datetime")] public DateTime? ValidTo { get; set; }
	[Column("disabled", TypeName = "int")] public int? Disabled { get; set; }
	[Column("countgroup", TypeName = "varchar(50)")][MaxLength(50)] public string? CountGroup { get; set; }
	[Column("presencetime", TypeName = "int")] public int? PresenceTime { get; set; }
	[Column("nrmovements", TypeName = "int")] public int? NrMovements { get; set; }
	[Column("canbeappperson", TypeName = "int")] public int? CanBeAppPerson { get; set; }
	[Column("carriergroup", TypeName = "varchar(100)")][MaxLength(100)] public string? CarrierGroup { get; set; }
	[Column("mobilephonenumber", TypeName = "varchar(25)")][MaxLength(25)] public string? MobilePhoneNumber { get; set; }
	/// <summary>
	/// Maps to the email column, not a column named after the property.
	/// </summary>
	[Column("email", TypeName = "varchar(128)")][MaxLength(128)] public string? MailAddress { get; set; }
	[Column("canbeguard", TypeName = "int")] public int? CanBeGuard { get; set; }
	[Column("language", TypeName = "varchar(12)")][MaxLength(12)] public string? Language { get; set; }
	[Column("username", TypeName = "varchar(40)")][MaxLength(40)] public string? UserName { get; set; }
	[Column("isreadonly", TypeName = "int")] public int? IsReadOnly { get; set; }
	/// <summary>
	/// Status, Timestamp and Errorcode hold the outcome of processing this row, as opposed to the
	/// input fields above them.
	/// </summary>
	[Column("status", TypeName = "varchar(1000)")][MaxLength(1000)] public string? Status { get; set; }
	[Column("timestamp", TypeName = "datetime")] public DateTime? Timestamp { get; set; }
	/// <summary>
	/// Errorcode is a varchar(10) string, not an int, so GetImportErrorMessage compares exact text.
	/// For example, "01" does not match the "1" arm and falls to the unknown-code message.
	/// </summary>
	[Column("errorcode", TypeName = "varchar(10)")][MaxLength(10)] public string? Errorcode { get; set; }
	[Column("isactive", TypeName = "int")] public int? IsActive { get; set; }
	[Column("externalbadgenumber", TypeName = "varchar(32)")][MaxLength(32)] public string? ExternalBadgeNumber { get; set; }
	[Column("blockreason", TypeName = "varchar(50)")][MaxLength(50)] public string? BlockReason { get; set; }
	[Column("violaton", TypeName = "varchar(50)")][MaxLength(50)] public string? Violaton { get; set; }
	/// <summary>
	/// ViolatonType is limited to a single character.
	/// </summary>
	[Column("violatontype", TypeName = "varchar(1)")][MaxLength(1)] public string? ViolatonType { get; set; }
	[Column("description", TypeName = "varchar(50)")][MaxLength(50)] public string? Description { get; set; }
	[Column("carrierproperty", TypeName = "varchar(10)")][MaxLength(10)] public string? CarrierProperty { get; set; }
	[Column("viewlog", TypeName = "int")] public int? ViewLog { get; set; }
	[Column("osssoupdateinterval", TypeName = "int")] public int? OssSoUpdateInterval { get; set; }
	[Column("externalreference", TypeName = "varchar(50)")][MaxLength(50)] public string? ExternalReference { get; set; }
	[Column("toggle", TypeName = "int")] public int? Toggle { get; set; }
	[Column("extendedunlock", TypeName = "int")] public int? ExtendedUnlock { get; set; }
	[Column("foureyesenabled", TypeName = "int")] public int? FourEyesEnabled { get; set; }
	/// <summary>
	/// The approver is given by personnel number plus an int type, with no navigation property to a
	/// person entity.
	/// </summary>
	[Column("approver_personnelnr", TypeName = "varchar(50)")][MaxLength(50)] public string? ApproverPersonnelNr { get; set; }
	[Column("approver_type", TypeName = "int")] public int? ApproverType { get; set; }
	[Column("osssoblacklistenabled", TypeName = "int")] public int? OssSoBlackListEnabled { get; set; }

	/// <summary>
	/// Get the human readable message for the import error code.
	/// </summary>
	/// <returns>Human readable error message.</returns>
	public string GetImportErrorMessage()
	{
		// Compares the string against fixed constants and returns a message literal. Placeholders
		// such as <freefieldid> or <entrancename> are returned as written and are not filled from
		// this row's fields. Codes absent from the table, such as "20" or "31", fall to the last
		// arm, so Errorcode "31" yields "Unknown import error code 31.". The null arm matches only
		// a null Errorcode, never a string. The doubled quote in the "49" text is returned
		// verbatim.
		return Errorcode switch
		{
			"0" => "Import data succeeded.",
			// General errors //
			"1" => "Unknown import function found.",
			"2" => "Unknown carrier type.",
			"3" => "Unknown gender type.",
			"4" => "Unknown AEOS user.",
			// Persons and Carriers errors //
			"11" => "Employee can not be inserted, it already exist.",
			"12" => "Employee can not be updated, it does not exist.",
			"13" => "Visitors can not be inserted, it already exist.",
			"14" => "Employee can not be deleted, it does not exist.",
			"15" => "Visitors can not be deleted.",
			"16" => "Contractor can not be inserted, it already exist.",
			"17" => "Contractor can not be updated, it does not exist.",
			"18" => "Contractor can not be deleted, it does not exist.",
			"19" => "Visitors can not be updated, it does not exist.",
			"21" => "Unknown identifier type (map).",
			"22" => "Unknown template.",
			"23" => "Unknown vendor.",
			"24" => "Unknown contact person.",
			// Import visitor data //
			"25" => "No contact person defined, this is mandatory. (Only for visitors)",
			"26" => "Invalid date range, arrival date is after leave date.",
			"27" => "No leave date defined, this is mandatory. (Only for visitors)",
			"28" => "Unknown unit.",
			"29" => "Unknown count-group.",
			"30" => "Invalid identifier.",
			"32" => "Identifier already issued.",
			"33" => "Can not withdraw identifier, it is not issued.",
			"34" => "Mandatory field arrivaldatetime is empty.",
			"35" => "Mandatory field personnelnr is empty.",
			"36" => "Maximum amount of identifiers reached.",
			"37" => "No unit defined, this is mandatory.",
			"38" => "No valid date defined.",
			// Free fields //
			"41" => "No data entered for required field: <freefieldid>",
			"42" => "Entered value for field <freefieldid> is NOT a NUMERIC value, value = <freefielddata>",
			"43" => "Entered value for field <freefieldid> is NOT a BOOLEAN value, value = <freefielddata>",
			"44" => "Entered value for field <freefieldid> is NOT a DATE value, value = <freefielddata>",
			"45" => "Entered value for field <freefieldid> is NOT a TIME value, value = <freefielddata>",
			"46" => "Entered value for field <freefieldid> is NOT a DATETIME value, value = <freefielddata>",
			"49" => "Mismatch between number of freefieldid''s and data",
			// Authorizations //
			"50" => "Unable to issue/modify/delete an authorization, person does not exist",
			"51" => "Unknown entrance, <entrancename> not found.",
			"52" => "Unknown schedule, < schedulename> not found.",
			"53" => "No entrance or schedule is given.",
			"54" => "Unable to remove entrance authorization for <entrance>, it does not exist.",
			"55" => "Unknown entrancegroup, <entrancegroupname> not found.",
			"56" => "No entrance-group or schedule is given.",
			"57" => "Unable to remove entrance-group authorization for <entrancegroup>, it does not exist.",
			"58" => "Unable to remove template authorization for <template>, it does not exist.",
			"59" => "Authorization is not allowed.",
			"60" => "Person does not exist",
			"61" => "Department does not exist",
			// Import visitor Temporary Badge data
			"62" => "Unknown temporary identifier type (map).",
			"63" => "Invalid temporary identifier.",
			// Locker //
			"64" => "Unknown verifier.",
			"65" => "Mandatory field: valid from.",
			"66" => "No locker is given.",
			"67" => "The locker is assigned to another person in the defined period.",
			"68" => "Unable to remove locker authorization for <locker> assigned to carrier <carrier nr>, it does not exist.",
			"69" => "Locker is unknown",
			// Visitor vehicles //
			"71" => "Car can not be inserted, it already exist.",
			"72" => "Car can not be updated, it does not exist.",
			"73" => "Car can not be deleted, it does not exist.",
			// Import Carrier Groups
			"74" => "Unknown Carrier Group.",
			// Blocking reasons //
			"75" => "Block reason not unique",
			"76" => "Block reason is mandatory",
			// Contractor management
			"80" => "Option Contractor management NOT active",
			"81" => "Mandatory field Template name is empty.",
			"82" => "Template name is not unique.",
			"83" => "Cannot add an overlapping authorisation.",
			"84" => "No authorization permission due to entrance filter",
			// Visit management
			"85" => "Option Visit management NOT active",
			"86" => "Carrier type not supported",
			"87" => "Overlapping visits",
			"88" => "Visit not found",
			"89" => "Function cannot be performed on visitor, option Visit-management is active.",
			"90" => "The contact person is invalid. The validity is incorrect.",
			// Violation/blacklist
			"91" => "Option Violation/Blacklist not active",
			"92" => "Violation/Blacklist category not found",
			"93" => "Violation type invalid",
			"94" => "Carrier not found",
			"95" => "Could not retrieve blacklisted carrier",
			// Scheduled import OSS - SO //
			"96" => "No valid period defined",
			"97" => "Max. OSS-SO scheduled reached",
			// Barcode print import //
			"100" => "Undefined",
			"101" => "Field mandatory",
			"103" => "Field data out of range",
			// Other
			"105" => "Function is not allowed/supported (by option)",
			"110" => "Option Intrusion2 not active",
			"111" => "Option OSS-SO not active",
			"112" => "Option OffLine not active",
			"113" => "Option Cabinet - Keys not active",
			null => "Import not processed yet.",
			_ => $"Unknown import error code {Errorcode}."
		};
	}
}
