/*
 * Pairs a source and a target check constraint for comparison, and gives each pair its own
 * ExtendedPropertyMapping child as it is built. AddMappings passes that child to the caller.
 * ApplyTo turns the pair into a single script action built from the source side.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;

public sealed class CheckConstraintPair : EntityPair<CheckConstraintEntity>, ISyncPair
{
	private ExtendedPropertyMapping syncMapping;

	[SpecialName]
	public CheckConstraintMapping Owner()
	{
		// Reads the inherited owner field through object, so if a mapping of another type was
		// stored, this cast throws InvalidCastException.
		return (CheckConstraintMapping)(object)owner;
	}

	[SpecialName]
	internal void SetOwner(CheckConstraintMapping value)
	{
		owner = value;
	}

	[SpecialName]
	public ExtendedPropertyMapping SyncMapping()
	{
		return syncMapping;
	}

	[SpecialName]
	internal void SetSyncMapping(ExtendedPropertyMapping value)
	{
		syncMapping = value;
	}

	internal CheckConstraintPair(CheckConstraintMapping mapping, CheckConstraintEntity source, CheckConstraintEntity target)
		: base((IMapping)mapping, source, target)
	{
		InitializeMappings(mapping);
	}

	internal CheckConstraintPair(CheckConstraintMapping mapping, CheckConstraintPair other)
		: base((IMapping)mapping, (EntityPair<CheckConstraintEntity>)other)
	{
		InitializeMappings(mapping);
	}

	private void InitializeMappings(CheckConstraintMapping mapping)
	{
		// Both constructors call this, so every pair gets its own child mapping, sharing the
		// owner's OptionsStorage and parented to this pair. That includes a pair copied from
		// another pair.
		syncMapping = new ExtendedPropertyMapping(mapping.OptionsStorage, this);
	}

	public override void AddMappings(IList<IMapping> mappings)
	{
		mappings.Add((IMapping)syncMapping);
	}

	/// <summary>
	/// Always emits one CheckConstraintScript for the source, whatever the tracker or marker hold.
	/// </summary>
	void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
	{
		actions.Add(new CheckConstraintScript(base.Source));
	}
}
