using AeosDatabase.Entities;
using Microsoft.EntityFrameworkCore;

namespace AeosDatabase;

/// <summary>
/// Writes Import rows for the database side to process and reads their status back by id.
/// </summary>
public class AeosImportService(AeosDbContext context)
{
    private readonly AeosDbContext _context = context;

    
    /// <summary>
    /// Imports a list of free fields (ff tokens) for a carrier (identified by its personnel number) into AEOS
    /// </summary>
    /// <returns>The import ID of the given import item. query will return "f" or "t".</returns>
    public int ImportFreeFields(string personnelNr, int carrierType, Dictionary<string, string> freeFields)
        => ImportFreeFieldsAsync(personnelNr, carrierType, freeFields).GetAwaiter().GetResult();
    
    /// <summary>
    /// Imports a list of free fields (ff tokens) for a carrier (identified by its personnel number) into AEOS
    /// </summary>
    /// <returns>The import ID of the given import item. query will return "f" or "t".</returns>
    public async Task<int> ImportFreeFieldsAsync(string personnelNr, int carrierType, Dictionary<string, string> freeFields, CancellationToken ct = new ())
    {
        var import = new Import
        {
            PersonnelNr = personnelNr,
            CarrierType = carrierType,
            Function = ImportFunctions.INS_OR_UPD_CARRIER_WO_EMPTY_FIELDS_OR_TEMPLATE,
            FreeFieldId = string.Join("|", freeFields.Keys),
            FreeFieldData = string.Join("|", freeFields.Values)
        };
        
        _context.Imports.Add(import);
        await _context.SaveChangesAsync(ct);
        
        // Read after the save so that the id assigned on insert is returned, which is what
        // GetImportStatus expects.
        return import.Id;
    }

    public int ImportFreeField(
        string personnelNr, 
        int carrierType, 
        string fieldId, 
        string fieldValue) 
        => ImportFreeFieldAsync(personnelNr, carrierType, fieldId, fieldValue).GetAwaiter().GetResult();

    public async Task<int> ImportFreeFieldAsync(
        string personnelNr, 
        int carrierType, 
        string fieldName, 
        string fieldValue, 
        CancellationToken ct = new ())
    {
        var import = new Import
        {
            PersonnelNr = personnelNr,
            CarrierType = carrierType,
            Function = ImportFunctions.INS_OR_UPD_CARRIER_WO_EMPTY_FIELDS_OR_TEMPLATE,
            FreeFieldId = fieldName,
            FreeFieldData = fieldValue,
        };
        
        _context.Imports.Add(import);
        await _context.SaveChangesAsync(ct);
        
        return import.Id;

    }

    public string GetImportStatus(int importId)
        => GetImportStatusAsync(importId).GetAwaiter().GetResult();

    public async Task<string> GetImportStatusAsync(int importId, CancellationToken ct = new())
    {
        var status = await _context.Imports
            .Where(p => p.Id == importId)
            .Select(p => p.Status)
            .FirstOrDefaultAsync(ct);
        
        // "?" covers both an unknown import id and a row whose status is still null.
        return status ?? "?";
    }
    
   
}
