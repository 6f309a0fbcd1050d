/*
 * Holds one dependency edge: a source entity, a target entity, the AccessFlags on the edge and an
 * ObjectKind2 value. All four are set only by the constructor and exposed through read-only
 * accessors.
 */
using System;
using System.Runtime.CompilerServices;
using Devart.DbEntities;

internal sealed class DependencyLink
{
	private IDbEntity source;

	private IDbEntity target;

	private AccessFlags flags;

	private ObjectKind2 kind;

	[SpecialName]
	public IDbEntity Source()
	{
		return source;
	}

	[SpecialName]
	public IDbEntity Target()
	{
		return target;
	}

	[SpecialName]
	public AccessFlags Flags()
	{
		return flags;
	}

	[SpecialName]
	public ObjectKind2 Kind()
	{
		return kind;
	}

	internal DependencyLink(IDbEntity source, IDbEntity target, AccessFlags flags, ObjectKind2 kind)
	{
		this.source = source;
		this.target = target;
		this.flags = flags;
		this.kind = kind;
	}
}
