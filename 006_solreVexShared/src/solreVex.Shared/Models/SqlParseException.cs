/*
 * Reports a failed SQL parse, keeping each parser error message beside the summary.
 */
namespace solreVex.Shared.Models;

public class SqlParseException(string message, List<string> errors) : Exception(message)
{
    public List<string> Errors { get; } = errors;
}
