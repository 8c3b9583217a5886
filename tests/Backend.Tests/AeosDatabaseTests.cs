using AeosDatabase;
using AeosDatabase.Entities;
using AeosDatabase.Entities.Carriers;
using Microsoft.EntityFrameworkCore;

namespace Backend.Tests;

public sealed class AeosDatabaseTests : IDisposable
{
    private readonly StandIn _standIn = new();
    private readonly AeosDbContext _context;

    public AeosDatabaseTests()
    {
        _context = new AeosDbContext(_standIn.ConnectionString);
    }

    public void Dispose()
    {
        _context.Dispose();
        _standIn.Dispose();
    }

    [Fact]
    public void GivesTheCarrierFieldNames()
    {
        var names = new AeosCarrierService(_context).GetFieldNames();
        Assert.Contains("LastName", names);
        Assert.Contains("DepartmentId", names);
        Assert.DoesNotContain("Department", names);
        Assert.DoesNotContain("FreeFieldAssignments", names);
    }

    [Fact]
    public async Task GivesTheFreeFieldNames()
    {
        var service = new AeosCarrierService(_context);
        // Assert.Equal compares sequences in order, so free-field names must come in this order,
        // which is not alphabetical.
        Assert.Equal(["Function", "Floor", "Remarks"], service.GetFreeFieldNames());
        Assert.Equal(["Function", "Floor", "Remarks"], await service.GetFreeFieldNamesAsync());
    }

    [Fact]
    public async Task FindsCarriers()
    {
        var service = new AeosCarrierService(_context);
        Assert.Equal([102L], service.FilterCarriers(new() { ["LastName"] = "Jansen", ["CarrierType"] = "1" }));
        Assert.Equal([101L], service.FilterCarriers(new() { ["Function"] = "Engineer", ["Floor"] = "3" }, isFreeField: true));
        Assert.Equal(new[] { 102L }, await service.FilterCarriersAsync(new() { ["Floor"] = "1" }, isFreeField: true));
        Assert.Empty(await service.FilterCarriersAsync(new() { ["Function"] = "Guard", ["Floor"] = "3" }, isFreeField: true));
    }

    [Fact]
    public void FindingCarriersRefusesUnknownPropertiesWrongValuesAndNoFilter()
    {
        var service = new AeosCarrierService(_context);
        Assert.Throws<ArgumentException>(() => service.FilterCarriers(new() { ["ShoeSize"] = "42" }));
        // Besides unknown properties, a CarrierType value of "visitor" is refused, and an empty
        // filter throws rather than matching every carrier.
        Assert.Throws<ArgumentException>(() => service.FilterCarriers(new() { ["CarrierType"] = "visitor" }));
        Assert.Throws<ArgumentException>(() => service.FilterCarriers(new()));
    }

    [Fact]
    public async Task GivesOneCarrierWithWhatBelongsToIt()
    {
        var service = new AeosCarrierService(_context);

        // Free fields Function and Floor are both asked for, yet the visitor's dictionary holds
        // only Function, so a free field without a value is left out.
        var visitor = service.GetCarrierDto(103, null, ["Function", "Floor"], true, true, true, true)!;
        Assert.Equal(("Bakker", "V001", "3001"), (visitor.LastName, visitor.PersonnelNr, visitor.BadgeNumber));
        Assert.Equal(new Dictionary<string, string> { ["Function"] = "Visitor" }, visitor.FreeFieldValues);
        Assert.Equal(("de Vries", 101L), (visitor.ContactPerson.LastName, visitor.ContactPerson.Id));
        Assert.Equal(101L, (await service.GetCarrierDtoAsync(103, includeContactPerson: true))!.ContactPerson.Id);

        var employee = (await service.GetCarrierDtoAsync(101, includeFreeFields: ["Floor"], includeBadgeNumber: true, includeDepartement: true, includePicture: true))!;
        Assert.Equal(("Engineering", "1001", "3", 16), (employee.DepartmentName, employee.BadgeNumber, employee.FreeFieldValues["Floor"], employee.Picture.Length));

        var named = service.GetCarrierDto(102, includeFields: ["LastName"])!;
        // With includeFields limited to LastName, other fields such as PersonnelNr stay null; an
        // unknown id gives a null DTO.
        Assert.Equal(("Jansen", null), (named.LastName, named.PersonnelNr));
        Assert.Null(service.GetCarrierDto(999));
    }

    [Fact]
    public async Task ImportsFreeFieldsAndReadsTheStatus()
    {
        var service = new AeosImportService(_context);
        var first = service.ImportFreeFields("E001", 1, new() { ["Function"] = "Architect", ["Floor"] = "4" });
        var second = await service.ImportFreeFieldAsync("E002", 1, "Floor", "2");
        // The status is set directly on the server so that the import reads as processed; an
        // unknown import id gives "?".
        _standIn.Server.Execute($"UPDATE dbo.import SET status = 't' WHERE id = {second}");

        var import = _context.Imports.Single(p => p.Id == first);
        // Several free fields go into one import row, with names and values joined by '|' in the
        // dictionary's order, under function 10.
        Assert.Equal((10, 1, "E001", "Function|Floor", "Architect|4"), (import.Function, import.CarrierType, import.PersonnelNr, import.FreeFieldId, import.FreeFieldData));
        Assert.Equal("t", service.GetImportStatus(second));
        Assert.Equal("?", await service.GetImportStatusAsync(999));
    }

    [Fact]
    public void GivesSystemProperties()
    {
        var service = new AeosSystemPropertyService(_context);
        Assert.Equal("Head office", service.GetSystemPropertyString("SiteName"));
        Assert.True(service.GetSystemPropertyBool("ImportEnabled"));
        Assert.Equal(5, service.GetSystemPropertyInt("MaxBadges"));
        // A property whose value is not a number gives 0 instead of throwing.
        Assert.Equal(0, service.GetSystemPropertyInt("SiteName"));
        // Order() is applied because the expected order of property names is not fixed.
        Assert.Equal(["ImportEnabled", "Language", "MaxBadges", "SiteName"], service.GetAllSystemPropertyNames().Order());
    }

    [Fact]
    public void GivesImportErrorMessages()
    {
        Assert.Equal("Unknown contact person.", new Import { Errorcode = "24" }.GetImportErrorMessage());
        Assert.Equal("Import not processed yet.", new Import().GetImportErrorMessage());
        Assert.Equal("Unknown import error code 20.", new Import { Errorcode = "20" }.GetImportErrorMessage());
    }

    [Fact]
    public async Task SavesOnlyImports()
    {
        _context.Add(new Carrier { Id = 900, LastName = "Nobody" });
        _context.Imports.Add(new Import { Function = 10, PersonnelNr = "E003" });
        Assert.Equal(1, _context.SaveChanges());

        _context.Update(new Carrier { Id = 101, LastName = "Changed" });
        _context.Imports.Add(new Import { Function = 10, PersonnelNr = "E004" });
        Assert.Equal(1, await _context.SaveChangesAsync());

        Assert.Equal(["E003", "E004"], _context.Imports.Select(p => p.PersonnelNr).ToArray());
        Assert.Equal(4, _context.Carriers.Count());
        Assert.Equal("de Vries", _context.Carriers.Single(p => p.Id == 101).LastName);
    }
}
