/*
 * Turns script text into a list of classified T-SQL tokens. ScriptSource hands out a string one
 * char at a time. BatchTokenizer reads that reader to the end in its constructor, lexes the
 * collected text once with ScriptDom, and then steps through the token list with MoveNext, mapping
 * each ScriptDom token type onto the smaller TokenType set. MoveNext must return true before any
 * token property is read. SqlIdentifier separately adds and removes bracket quoting on names.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Devart.Foundation.SQLServer;
using Microsoft.SqlServer.TransactSql.ScriptDom;

namespace Devart.Foundation.SQLServer
{
    /// <summary>The item a definition reader reports with its data (no members are read).</summary>
    public sealed class DefinitionItem
    {
    }
}

/// <summary>Reads a script's text one char at a time; -1 at the end.</summary>
public sealed class ScriptSource : IStringReader
{
    private string text;
    private int position;

    public ScriptSource(string text)
    {
        // A null script becomes an empty one, so the first ReadNext returns -1 instead of
        // throwing.
        this.text = text ?? string.Empty;
    }

    public int ReadNext()
    {
        // The post-increment returns the current char and then advances. Once position reaches the
        // length, every later call returns -1.
        return this.position < this.text.Length ? this.text[this.position++] : -1;
    }

    public void Dispose()
    {
        // After Dispose the reader behaves as an empty script: whatever position it had reached,
        // ReadNext now returns -1.
        this.text = string.Empty;
    }
}

/// <summary>
/// Splits a script into T-SQL tokens with ScriptDom's lexer, so that a "GO" inside a string or a
/// comment is not taken for a separator. TokenStart/TokenEnd are char offsets into the script.
/// </summary>
public sealed class BatchTokenizer : IDisposable
{
    private IStringReader source;
    private IList<TSqlParserToken> tokens;
    /// <summary>
    /// -1 means "before the first token". Reading Current at this index throws until MoveNext has
    /// succeeded.
    /// </summary>
    private int index = -1;

    public BatchTokenizer(IStringReader source)
    {
        this.source = source;
        StringBuilder text = new StringBuilder();
        // The source is read to the end here, so the reader is exhausted once the constructor
        // returns. The loop stops at the first negative value.
        for (int c = source.ReadNext(); c >= 0; c = source.ReadNext())
            text.Append((char)c);
        IList<ParseError> errors;
        // The lexer runs once over the whole text, so token offsets are char positions in that
        // same string. The true argument sets the parser's initial QUOTED_IDENTIFIER setting.
        this.tokens = new TSql160Parser(true).GetTokenStream(new StringReader(text.ToString()), out errors);
    }

    public bool MoveNext()
    {
        // The check comes before the increment. After the last token the index stays on it, and
        // Current keeps returning that token.
        if (this.index + 1 >= this.tokens.Count)
            return false;
        this.index++;
        return true;
    }

    private TSqlParserToken Current
    {
        get { return this.tokens[this.index]; }
    }

    public string TokenText
    {
        get { return this.Current.Text ?? string.Empty; }
    }

    public int TokenStart
    {
        get { return this.Current.Offset; }
    }

    public int TokenEnd
    {
        // The end is exclusive. For example, "GO" at offset 10 gives start 10 and end 12. It is
        // computed from TokenText, so a null Text gives a zero-length token.
        get { return this.Current.Offset + this.TokenText.Length; }
    }

    public TokenType TokenType
    {
        get
        {
            TSqlParserToken token = this.Current;
            // Go is reported as Word, the same as an identifier, so callers can't tell the two
            // apart by type alone.
            switch (token.TokenType)
            {
                case TSqlTokenType.EndOfFile:
                    return TokenType.EndOfInput;
                case TSqlTokenType.WhiteSpace:
                    return TokenType.Whitespace;
                case TSqlTokenType.SingleLineComment:
                    return TokenType.LineComment;
                case TSqlTokenType.MultilineComment:
                    return TokenType.BlockComment;
                case TSqlTokenType.AsciiStringLiteral:
                case TSqlTokenType.UnicodeStringLiteral:
                    return TokenType.StringLiteral;
                case TSqlTokenType.Integer:
                case TSqlTokenType.Numeric:
                case TSqlTokenType.Real:
                case TSqlTokenType.Money:
                case TSqlTokenType.HexLiteral:
                    return TokenType.Number;
                case TSqlTokenType.Identifier:
                case TSqlTokenType.Go:
                    return TokenType.Word;
                case TSqlTokenType.QuotedIdentifier:
                case TSqlTokenType.AsciiStringOrQuotedIdentifier:
                case TSqlTokenType.Variable:
                    return TokenType.Identifier;
            }
            // Keywords not listed above become Word. Anything else with text, such as punctuation,
            // becomes Operator; only tokens without text are Unknown.
            if (token.IsKeyword())
                return TokenType.Word;
            return string.IsNullOrEmpty(token.Text) ? TokenType.Unknown : TokenType.Operator;
        }
    }

    public void Dispose()
    {
        // Only the reader is released. The token list is kept, so tokens can still be read after
        // Dispose.
        if (this.source != null)
            this.source.Dispose();
        this.source = null;
    }
}

/// <summary>T-SQL identifier quoting: [name] with ']' doubled.</summary>
public static class SqlIdentifier
{
    public static string Quote(string name)
    {
        // Example: a]b becomes [a]]b]. A null name quotes to [].
        return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
    }

    public static string Unquote(string name)
    {
        // Brackets are stripped only when both ends have one, so [a]]b] gives a]b. Anything else,
        // including null, comes back unchanged.
        if (name != null && name.Length >= 2 && name[0] == '[' && name[name.Length - 1] == ']')
            return name.Substring(1, name.Length - 2).Replace("]]", "]");
        return name;
    }
}
