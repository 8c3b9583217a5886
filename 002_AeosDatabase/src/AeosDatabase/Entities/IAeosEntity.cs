namespace AeosDatabase.Entities;

/// <summary>
/// Marks the entity classes of the AEOS database.
/// </summary>
public interface IAeosEntity;
