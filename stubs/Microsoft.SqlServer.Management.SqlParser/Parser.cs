// Stand-in for the Microsoft.SqlServer.Management.SqlParser package, which NuGet does not serve here.
// Only the members that SqlServerShared calls; the parsing itself is done by Microsoft.SqlServer.TransactSql.ScriptDom.
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Microsoft.SqlServer.Management.SqlParser.Parser;

/// <summary>
/// Only three tokens are named here, and all ids are this stub's own; the real Tokens enum names
/// far more tokens with its own values.
/// </summary>
public enum Tokens
{
    TOKEN_DELETE = 1,
    TOKEN_DROP = 2,
    TOKEN_ORDER = 3,
    LAST_TOKEN = 4
}

public sealed record Error(string Message);

public sealed record Token(int Id);

public sealed class SqlScript(IReadOnlyList<TSqlStatement> children, IReadOnlyList<Token> tokens)
{
    /// <summary>One child a statement of the script.</summary>
    public IReadOnlyList<TSqlStatement> Children { get; } = children;

    public IReadOnlyList<Token> Tokens { get; } = tokens;
}

public sealed class ParseResult(IReadOnlyList<Error> errors, SqlScript script)
{
    public IReadOnlyList<Error> Errors { get; } = errors;

    public SqlScript Script { get; } = script;
}

public static class Parser
{
    public static ParseResult Parse(string sql)
    {
        var fragment = new TSql170Parser(true).Parse(new StringReader(sql), out var parseErrors);
        var errors = parseErrors.Select(e => new Error(e.Message)).ToList();
        var statements = (fragment as TSqlScript)?.Batches.SelectMany(b => b.Statements).ToList() ?? [];
        var tokens = (fragment?.ScriptTokenStream ?? []).Select(t => new Token(t.TokenType switch
        {
            TSqlTokenType.Delete => (int)Tokens.TOKEN_DELETE,
            TSqlTokenType.Drop => (int)Tokens.TOKEN_DROP,
            TSqlTokenType.Order => (int)Tokens.TOKEN_ORDER,
            _ => (int)Tokens.LAST_TOKEN + (int)t.TokenType
        })).ToList();
        return new ParseResult(errors, new SqlScript(statements, tokens));
    }
}
