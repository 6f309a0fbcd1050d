/*
 * Pairs a source and a target SQL column for comparison. Each constructor gives the pair its own
 * ExtendedPropertyMapping child, built from the owning mapping's OptionsStorage. AddMappings
 * reports that child, and ApplyTo emits one ColumnScript from the source column.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Devart.Compare;
using Devart.SchemaCompare.SQLServer;

public sealed class ColumnPair : EntityPair<SqlColumn>, ISyncPair
{
	private ExtendedPropertyMapping syncMapping;

	[SpecialName]
	public ColumnMapping Owner()
	{
		return (ColumnMapping)(object)owner;
	}

	[SpecialName]
	internal void SetOwner(ColumnMapping value)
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
		// Replacing the child here changes what AddMappings reports later, because AddMappings
		// reads the field when it is called.
		syncMapping = value;
	}

	internal ColumnPair(ColumnMapping mapping, SqlColumn source, SqlColumn target)
		: base((IMapping)mapping, source, target)
	{
		syncMapping = new ExtendedPropertyMapping(mapping.OptionsStorage, this);
	}

	internal ColumnPair(ColumnMapping mapping, ColumnPair other)
		: base((IMapping)mapping, (EntityPair<SqlColumn>)other)
	{
		syncMapping = new ExtendedPropertyMapping(mapping.OptionsStorage, this);
	}

	public override void AddMappings(IList<IMapping> mappings)
	{
		mappings.Add((IMapping)syncMapping);
	}

	void ISyncPair.ApplyTo(IList<ScriptAction> actions, ChangeTracker tracker, EmptyMarker marker)
	{
		// Tracker and marker are not consulted; only the source column feeds the script.
		actions.Add(new ColumnScript(base.Source));
	}
}
