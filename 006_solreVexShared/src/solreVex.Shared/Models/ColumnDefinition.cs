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

    public string AliasName { get; set; } = "";

    public int? MaxLength { get; set; }

    public bool IsRequired { get; set; }

    public bool IsPrimaryKey { get; set; }

    public bool IsHidden { get; set; }

    public bool Ignore { get; set; }

    public ColumnFunction Function { get; set; }
}
