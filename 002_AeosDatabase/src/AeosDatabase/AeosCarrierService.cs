/*
 * Reads carrier data through an AeosDbContext and offers a synchronous and an asynchronous form of
 * each query. FilterCarriers returns the ids of matching carriers, matched either on free-field
 * values or on carrier columns through the Filter extension. GetCarrierDto loads one carrier,
 * optionally joined to its department and narrowed to chosen members, then fills a CarrierDto with
 * optional lookups that each run as a separate query: free fields, active badge number, contact
 * person and picture. Carrier column names are found by reflection and cached on the instance.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using AeosDatabase.Entities.Carriers;
using AeosDatabase.Entities.FreeFields;
using AeosDatabase.Entities.Identifiers;
using AeosDatabase.Entities.Tokens;
using AeosDatabase.Extensions;
using AeosDatabase.TransferObjects;

namespace AeosDatabase;

public class AeosCarrierService(AeosDbContext context)
{
    private readonly AeosDbContext _context = context;
    /// <summary>
    /// Empty until the first GetFieldNames call; an empty array means "not computed yet", so if
    /// Carrier had no column properties the reflection would rerun on every call.
    /// </summary>
    private string[] _carrierFieldNames = [];


    public string[] GetFieldNames()
    {
        
        // Only public instance properties carrying [Column] are counted, so properties without
        // that attribute never appear in the result.
        if(_carrierFieldNames.Length < 1) _carrierFieldNames = typeof(Carrier).GetProperties(BindingFlags.Public | BindingFlags.Instance)
            .Where(
                p => p.CustomAttributes.Any(
                    a => a.AttributeType == typeof(ColumnAttribute)
                )
            )
            .Select(p => p.Name).ToArray();
        
        return _carrierFieldNames;
        
    }

    /// <summary>
    /// Returns the name of every free field definition, with no filter and no ordering.
    /// </summary>
    public string[] GetFreeFieldNames() => _context.FreeFields.Select(p => p.Name).ToArray();
    public async Task<string[]> GetFreeFieldNamesAsync(CancellationToken ct = new ())
        => await _context.FreeFields.Select(p => p.Name).ToArrayAsync(ct);
    
    /// <inheritdoc cref="QueryableExtensions.Filter{T}(IQueryable{T},Dictionary{string,string},bool)" />
    public long[] FilterCarriers(Dictionary<string, string> values, bool isFreeField = false)
    {

       
        IQueryable<long> q;
        
        // Free-field mode matches on FreeFieldAssignments rows instead of the Carriers columns.
        if (isFreeField)
        {

            IQueryable<FreeFieldAssignment> freeFieldQuery = _context.FreeFieldAssignments
                .Include(p => p.FreeFieldDefinition);

            // Each pair adds an EXISTS condition that the same carrier has an assignment whose
            // definition name equals the key and whose value equals the value. The conditions are
            // ANDed, so {"A":"1","B":"2"} keeps only carriers that have both. An empty dictionary
            // adds no condition, so every carrier with at least one assignment is returned.
            foreach (var v in values)
            {
                freeFieldQuery = freeFieldQuery
                    .Where(p => 
                        _context.FreeFieldAssignments.Any(a => a.CarrierId == p.CarrierId
                        && a.FreeFieldDefinition.Name == v.Key && a.Value == v.Value));
            }
            
            // Distinct is needed because the query runs over assignments, so a carrier with three
            // assignments would otherwise appear three times.
            q = freeFieldQuery.Select(p => p.CarrierId).Distinct();
            
        }
        else
        {
            // Column matching is left to the Filter extension; only the ids are projected.
            q = _context.Carriers
                .Filter(values)
                .Select(p => p.Id);
        }


        return q.ToArray();
    }
    
    /// <inheritdoc cref="QueryableExtensions.Filter{T}(IQueryable{T},Dictionary{string,string},bool)" />
    public async Task<long[]> FilterCarriersAsync(
        Dictionary<string, string> values, 
        bool isFreeField = false,
        CancellationToken ct = new ())
    {

        IQueryable<long> q;
        
        if (isFreeField)
        {

            IQueryable<FreeFieldAssignment> freeFieldQuery = _context.FreeFieldAssignments
                .Include(p => p.FreeFieldDefinition);

            // Builds the same ANDed EXISTS conditions as FilterCarriers, one per pair.
            foreach (var v in values)
            {
                freeFieldQuery = freeFieldQuery
                    .Where(p => _context.FreeFieldAssignments.Any(a => a.CarrierId == p.CarrierId
                                && a.FreeFieldDefinition.Name == v.Key && a.Value == v.Value));
            }
            
            q = freeFieldQuery.Select(p => p.CarrierId).Distinct();
            
        }
        else
        {
            q = _context.Carriers
                .Filter(values)
                .Select(p => p.Id);
        }

        return await q.ToArrayAsync(ct);
    }


    /// <summary>
    /// Retrieves a carrier by its unique object ID and includes optional additional data.
    /// </summary>
    /// <param name="objectId">The unique identifier of the carrier.</param>
    /// <returns>A CarrierDto representing the carrier with the specified ID, including additional data if requested.</returns>
    public CarrierDto? GetCarrierDto(
        long objectId, 
        string[]? includeFields = null,
        string[]? includeFreeFields = null,
        bool includeContactPerson = false,
        bool includeBadgeNumber = false,
        bool includeDepartement = false,
        bool includePicture = false)
    {
        // Narrowed by id first; the optional Include and member selection then extend this
        // single-row query.
        var query = _context.Carriers.Where(p => p.Id == objectId);
        if(includeDepartement) query = query.Include(p => p.Department);
        // SelectMembers runs after Include, so the member list decides which carrier members are
        // loaded.
        if(includeFields != null) query = query.SelectMembers(includeFields);
        var carrier = query.FirstOrDefault();
        
        if(carrier == null) return null;
        
        // Id is set from objectId so the DTO carries the requested id whatever members
        // includeFields selected.
        var carrierDto = new CarrierDto(carrier)
        {
            Id = objectId,
        };

        // A null or empty array skips the lookup, so FreeFieldValues keeps whatever CarrierDto
        // gives it.
        if (includeFreeFields is { Length: > 0 }) 
            carrierDto.FreeFieldValues = GetFreeFieldValues(objectId, includeFreeFields);
        
        if(includeBadgeNumber) carrierDto.BadgeNumber = GetBadgeNumber(objectId);
        // The same includeFields list narrows the contact person, so both carriers load the same
        // members.
        if(includeContactPerson) carrierDto.ContactPerson = GetContactPerson(objectId, includeFields);
        if(includePicture) carrierDto.Picture = GetPicture(objectId);

        return carrierDto;
    }

    /// <summary>
    /// Asynchronously retrieves a carrier by its unique object ID in [Carriers] view and includes optional additional data from other views.
    /// </summary>
    /// <param name="objectId">The unique identifier of the carrier.</param>
    /// <returns>
    /// A task that represents the asynchronous operation. 
    /// The task result contains a CarrierDto representing the carrier with the specified ID, including additional data if requested.</returns>
    public async Task<CarrierDto?> GetCarrierDtoAsync(
        long objectId, 
        string[]? includeFields = null,
        string[]? includeFreeFields = null,
        bool includeContactPerson = false,
        bool includeBadgeNumber = false,
        bool includeDepartement = false,
        bool includePicture = false,
        CancellationToken ct = new ())
    {
        var query = _context.Carriers.Where(p => p.Id == objectId); 
        if(includeDepartement) query = query.Include(p => p.Department);
        if(includeFields != null) query = query.SelectMembers(includeFields);
        // Follows the same steps as GetCarrierDto, with every lookup awaited in turn.
        var carrier = await query.FirstOrDefaultAsync(ct);
        
        if(carrier == null) return null;
        
        var carrierDto = new CarrierDto(carrier)
        {
            Id = objectId,
        };

        if (includeFreeFields is { Length: > 0 }) 
            carrierDto.FreeFieldValues = await GetFreeFieldValuesAsync(objectId, includeFreeFields, ct);
        
        if(includeBadgeNumber) carrierDto.BadgeNumber = await GetBadgeNumberAsync(objectId, ct);
        if(includeContactPerson) carrierDto.ContactPerson = await GetContactPersonAsync(objectId, includeFields, ct);
        if(includePicture) carrierDto.Picture = await GetPictureAsync(objectId,  ct);

        return carrierDto;
    }

    #region GetCarrierDto helpers
    
    /// <summary>
    /// Takes the badge of the first non-withdrawn token assignment, with no ordering, so when
    /// several are active the one returned is not fixed. Returns "" when there is none.
    /// </summary>
    private string GetBadgeNumber(long objectId) 
        => _context.TokenAssignments.Where(p => p.CarrierId == objectId && p.Withdrawn == false)
            .Include(tokenAssignment => tokenAssignment.Token)
            .Select(p => p.Token.BadgeNumber)
            .FirstOrDefault() ?? "";

    private async Task<string> GetBadgeNumberAsync(long objectId, CancellationToken ct)
        => await _context.TokenAssignments.Where(p => p.CarrierId == objectId && p.Withdrawn == false)
            .Include(tokenAssignment => tokenAssignment.Token)
            .Select(p => p.Token.BadgeNumber)
            .FirstOrDefaultAsync(ct) ?? "";

    /// <summary>
    /// Retrieves the contact person for a specific carrier.
    /// include fields specifies the fields to include in the query (null when not retrieving the entire field)
    /// </summary>
    private CarrierDto? GetContactPerson(long objectId, string[]? includeFields = null)
    {
        // Keeps assignments of this carrier with relation type "C" and moves to the related
        // carrier's row.
        var query = _context.CarrierPersonAssignments
            .Include(p => p.RelatedCarrier)
            .Where(p => p.CarrierId == objectId && p.RelationType == "C")
            .Select(p => p.RelatedCarrier);

        if(includeFields != null) query = query.SelectMembers(includeFields);
        
        // Yields null when the carrier has no such assignment.
        return query.Select(p => new CarrierDto(p)).FirstOrDefault(); 
    }

    /// <summary>
    /// Retrieves the contact person for a specific carrier.
    /// include fields specifies the fields to include in the query (null when not retrieving the entire field)
    /// </summary>
    private async Task<CarrierDto?> GetContactPersonAsync(
        long objectId, 
        string[]? includeFields = null,
        CancellationToken ct = new ())
    {
        var query = _context.CarrierPersonAssignments
            .Include(p => p.RelatedCarrier)
            .Where(p => p.CarrierId == objectId && p.RelationType == "C")
            .Select(p => p.RelatedCarrier);

        if(includeFields != null) query = query.SelectMembers(includeFields);
        
        return await query.Select(p => new CarrierDto(p)).FirstOrDefaultAsync(ct); 
    }
    
    /// <summary>
    /// Keys are definition names; if one carrier had two assignments for the same name,
    /// ToDictionary would throw on the duplicate key.
    /// </summary>
    private Dictionary<string, string> GetFreeFieldValues(long objectId, string[] includeFieldNames)
        => BuildFreeFieldQuery(objectId, includeFieldNames).ToDictionary();

    private async Task<Dictionary<string, string>> GetFreeFieldValuesAsync(
        long objectId, 
        string[] includeFieldNames, 
        CancellationToken ct = new ())
        => await BuildFreeFieldQuery(objectId, includeFieldNames)
            .ToDictionaryAsync(p => p.Key, p => p.Value, ct);

    /// <summary>
    /// Contains becomes an IN list over the requested names. A requested name with no assignment is
    /// simply missing from the result, not mapped to an empty value.
    /// </summary>
    private IQueryable<KeyValuePair<string, string>> BuildFreeFieldQuery(long objectId, string[] includeFieldNames)
        => _context.FreeFieldAssignments
            .Include(p => p.FreeFieldDefinition)
            .Where(a => a.CarrierId == objectId && includeFieldNames.Contains(a.FreeFieldDefinition.Name))
            .Select(p => new KeyValuePair<string, string>(p.FreeFieldDefinition.Name, p.Value));

    /// <summary>
    /// Only pictures with PictureType 1 are read. Returns null when the carrier has none.
    /// </summary>
    private byte[]? GetPicture(long objectId)
        => _context.CarrierPictures
            .Where(p => p.CarrierId == objectId && p.PictureType == 1)
            .Select(p => p.Picture).FirstOrDefault();

    private async Task<byte[]?> GetPictureAsync(long objectId, CancellationToken ct)
        => await _context.CarrierPictures
            .Where(p => p.CarrierId == objectId && p.PictureType == 1)
            .Select(p => p.Picture).FirstOrDefaultAsync(ct);
    
    #endregion //------------------------------------------------------------------------------------------------
}
