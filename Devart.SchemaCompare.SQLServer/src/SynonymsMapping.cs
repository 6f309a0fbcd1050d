/*
 * Maps the synonyms of a database pair's source and target, building SynonymPair objects. The
 * parent is stored in the base field and can be swapped later through the internal Parent
 * overload.
 */
using Devart.Compare;
using Devart.DbEntities;
using Devart.SchemaCompare.SQLServer;
using System.Collections.Generic;

/// <summary>
/// Maps synonyms under a DatabasePair parent.
/// </summary>
public sealed class SynonymsMapping : SqlEntityMapping<SynonymPair, Synonym>
{
	public DatabasePair Parent()
	{
		return (DatabasePair)base.parent;
	}

	internal SynonymsMapping(SyncOptions options, DatabasePair parent) : base(options, parent)
	{
	}

	internal void Parent(DatabasePair parent)
	{
		base.parent = parent;
	}

	protected override SynonymPair CreatePair(Synonym source, Synonym target)
	{
		return new SynonymPair(this, source, target);
	}

	/// <summary>
	/// Each side is null when its entity is absent or its Synonyms part is unsupported or
	/// unavailable; GetPart is called only after both checks pass.
	/// </summary>
	protected override void GetPermissionParts(out IList<IDbEntity> sourceParts, out IList<IDbEntity> targetParts)
	{
		IPair parent = base.parent;
		sourceParts = ((parent.Source == null || !parent.Source.IsPartSupported("Synonyms") || !parent.Source.IsPartAvailable("Synonyms")) ? null : (IList<IDbEntity>)parent.Source.GetPart("Synonyms"));
		targetParts = ((parent.Target == null || !parent.Target.IsPartSupported("Synonyms") || !parent.Target.IsPartAvailable("Synonyms")) ? null : (IList<IDbEntity>)parent.Target.GetPart("Synonyms"));
	}
}
