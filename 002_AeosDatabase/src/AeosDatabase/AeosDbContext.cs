/*
 * Opens SQL Server with the given connection string and applies every entity configuration found
 * in its own assembly. It also exposes a set for each mapped entity. Queries default to no
 * tracking, with detailed errors and sensitive data logging enabled. Before each save, every
 * tracked entry that is not a newly added Import is detached, so saving can only insert Import
 * rows.
 */
using AeosDatabase.Entities;
using AeosDatabase.Entities.Carriers;
using AeosDatabase.Entities.FreeFields;
using AeosDatabase.Entities.Identifiers;
using AeosDatabase.Entities.System;
using AeosDatabase.Entities.Tokens;
using Microsoft.EntityFrameworkCore;

namespace AeosDatabase;

public class AeosDbContext(string connectionString) : DbContext
{
    private readonly string _connectionString = connectionString;


    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        base.OnModelCreating(modelBuilder);
        // Picks up every IEntityTypeConfiguration class in this assembly, so a new mapping only
        // needs such a class.
        modelBuilder.ApplyConfigurationsFromAssembly(GetType().Assembly);
    }

    protected override void OnConfiguring(DbContextOptionsBuilder optionsBuilder)
    {
        // With NoTracking, loaded entities are not tracked, so edits to them never reach
        // SaveChanges.
        optionsBuilder
            .UseSqlServer(_connectionString)
            .EnableDetailedErrors()
            .EnableSensitiveDataLogging()
            .UseQueryTrackingBehavior(QueryTrackingBehavior.NoTracking);
        
        
        base.OnConfiguring(optionsBuilder);
    }
    
    private void DiscardUnsupportedChanges()
    {
        foreach (var changedEntity in ChangeTracker.Entries())
        {
            // For example, a modified Carrier or a deleted Import is detached and not written,
            // while an added Import is kept and inserted.
            if (changedEntity == null 
                || changedEntity.State != EntityState.Added 
                || changedEntity.Entity is not Import)
            {
                changedEntity.State = EntityState.Detached;
            }
        }
    }

    /// <summary>
    /// EF Core's parameterless SaveChanges calls this overload, so the filtering also applies to
    /// plain SaveChanges() calls.
    /// </summary>
    public override int SaveChanges(bool acceptAllChangesOnSuccess)
    {
        DiscardUnsupportedChanges();
        return base.SaveChanges(acceptAllChangesOnSuccess);
    }
    public override Task<int> SaveChangesAsync( bool acceptAllChangesOnSuccess, CancellationToken cancellationToken = new())
    {
        DiscardUnsupportedChanges();
        return base.SaveChangesAsync(acceptAllChangesOnSuccess, cancellationToken);
    }

    // Custom DB object mapping
    public DbSet<Carrier> Carriers => Set<Carrier>();
    public DbSet<CarrierPersonAssignment> CarrierPersonAssignments => Set<CarrierPersonAssignment>();
    public DbSet<CarrierPicture> CarrierPictures => Set<CarrierPicture>();
    public DbSet<FreeFieldDefinition> FreeFields => Set<FreeFieldDefinition>();
    public DbSet<FreeFieldAssignment> FreeFieldAssignments => Set<FreeFieldAssignment>();
    public DbSet<IdentifierType> IdentifierTypes => Set<IdentifierType>();
    public DbSet<Token> Tokens => Set<Token>();
    public DbSet<TokenAssignment> TokenAssignments => Set<TokenAssignment>();
    public DbSet<Import> Imports => Set<Import>();
    public DbSet<SystemProperty> SystemProperties => Set<SystemProperty>();
}
