namespace solreVex.Shared.Models;

public enum ColumnFunction
{
    None,
    Printer,
    Layout
}

public class ColumnDefinition
{
    public string EntityName { get; set; } = "";

    public string ColumnName { get; set; } = "";

    public string ColumnTypeName { get; set; } = "";

    private string? _aliasName;

    /// <summary>
    /// The name shown for the column (its caption); the column name where no alias is given.
    /// </summary>
    public string AliasName
    {
        get => string.IsNullOrEmpty(_aliasName) ? ColumnName : _aliasName;
        set => _aliasName = value;
    }

    public int? MaxLength { get; set; }

    public bool IsRequired { get; set; }

    public bool IsPrimaryKey { get; set; }

    public bool IsHidden { get; set; }

    public bool Ignore { get; set; }

    public ColumnFunction Function { get; set; }
}
