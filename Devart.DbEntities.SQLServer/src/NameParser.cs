using System;
using System.Collections.Generic;
using System.Text;

/// <summary>
/// Splits a SQL Server object name such as <c>[dbo].[My.Table]</c> into its schema and name.
/// </summary>
public static class NameParser
{
	/// <summary>
	/// Splits a two-part name at the last dot outside brackets. Brackets are removed and a doubled
	/// <c>]]</c> inside brackets stands for one <c>]</c>. Without a dot the schema is null.
	/// </summary>
	public static void ParseIdentifier(string identifier, out string schema, out string name)
	{
		List<string> parts = new List<string>();
		StringBuilder part = new StringBuilder();
		bool inBrackets = false;
		for (int i = 0; i < identifier.Length; i++)
		{
			char c = identifier[i];
			if (inBrackets)
			{
				if (c != ']')
					part.Append(c);
				else if (i + 1 < identifier.Length && identifier[i + 1] == ']')
					part.Append(identifier[++i]);
				else
					inBrackets = false;
			}
			else if (c == '[')
				inBrackets = true;
			else if (c == '.')
			{
				parts.Add(part.ToString());
				part.Length = 0;
			}
			else
				part.Append(c);
		}
		parts.Add(part.ToString());

		name = parts[parts.Count - 1];
		schema = parts.Count > 1 ? parts[parts.Count - 2] : null;
	}
}
