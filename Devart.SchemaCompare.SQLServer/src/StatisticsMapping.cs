/*
 * Maps the Statistics part of a parent pair's source and target, building StatisticsPair objects
 * for the base mapping.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

public sealed class StatisticsMapping : SqlEntityMapping<StatisticsPair, Statistics>
{
	internal StatisticsMapping(SyncOptions options, IPair parent) : base(options, parent)
	{
	}

	protected override StatisticsPair CreatePair(Statistics source, Statistics target)
	{
		return new StatisticsPair(this, source, target);
	}

	/// <summary>
	/// A side yields null when its entity is missing or its Statistics part is unsupported or
	/// unavailable; because the checks short-circuit, GetPart runs only after both pass.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Statistics") || !parent.Source.IsPartAvailable("Statistics")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Statistics"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Statistics") || !parent.Target.IsPartAvailable("Statistics")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Statistics"));
	}
}
