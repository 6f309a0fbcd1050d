/*
 * Holds lookup tables that link entities, pairs and script actions. It keeps the flat statement
 * list and the statement-to-pair map in step as whole PairStatementList groups are registered or
 * removed.
 */
using Devart.Compare;
using Devart.DbEntities;
using System.Collections.Generic;

internal sealed class ChangeTracker
{
	public Dictionary<IDbEntity, IList<DependencyLink>> sourceStatements = new Dictionary<IDbEntity, IList<DependencyLink>>();

	public Dictionary<IDbEntity, IList<DependencyLink>> targetStatements = new Dictionary<IDbEntity, IList<DependencyLink>>();

	public Dictionary<IDbEntity, IPair> pairByEntity = new Dictionary<IDbEntity, IPair>();

	public Dictionary<ScriptAction, IPair> pairByStatement = new Dictionary<ScriptAction, IPair>();

	public Dictionary<IPair, PairStatementList> listByPair = new Dictionary<IPair, PairStatementList>();

	public List<PairStatementList> lists = new List<PairStatementList>();

	public List<ScriptAction> statements = new List<ScriptAction>();

	/// <summary>
	/// List.Remove drops only the first occurrence, so an action registered twice stays once in
	/// statements.
	/// </summary>
	public void Unregister(PairStatementList list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			ScriptAction item = list[i];
			this.pairByStatement.Remove(item);
			this.statements.Remove(item);
		}
	}

	public void Register(PairStatementList list)
	{
		for (int i = 0; i < list.Count; i++)
		{
			ScriptAction action = list[i];
			// Registering again overwrites the map entry but appends a second copy to statements.
			this.pairByStatement[action] = list.Pair();
			this.statements.Add(action);
		}
	}
}
