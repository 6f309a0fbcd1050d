/*
 * A list of script actions tied to one pair, which is fixed at construction and read through
 * Pair().
 */
using Devart.Compare;
using System.Collections.Generic;

internal sealed class PairStatementList : List<ScriptAction>
{
	private IPair pair;

	internal IPair Pair()
	{
		return this.pair;
	}

	private void SetPair(IPair value)
	{
		this.pair = value;
	}

	internal PairStatementList(IPair pair)
	{
		this.SetPair(pair);
	}
}
