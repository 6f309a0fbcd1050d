using System;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

/// <summary>
/// Represents a database table or view index.
/// </summary>
public sealed class Index : SqlIndex
{
	/// <summary>
	/// Reference ids start at -1, meaning not loaded; the lazy getters throw
	/// PartNotAvailableException while they stay negative.
	/// </summary>
	private int keyRef = -1;
	private int dataSpaceRef = -1;
	/// <summary>
	/// Each nullable field is null until a loader sets it, and OverrideIsPartAvailable reports a part as
	/// available only when its field is non-null.
	/// </summary>
	private bool? isClustered;
	private bool? isUnique;
	private bool? hasFilter;
	private string filter;
	private bool? isPrimaryKey;
	private bool? isUniqueKey;
	private int? fillFactor;
	private bool? isPadded;
	private bool? ignoreDupKey;
	private bool? statisticsNoRecompute;
	private bool? allowRowLocks;
	private bool? allowPageLocks;

	private UniqueKey key;
	private IDbEntityCollection partitions;
	private SqlContainedObject dataSpace;

	/// <summary>
	/// Indicates whether the index is clustered.
	/// </summary>
	public bool IsClustered
	{
		get { return GetPartValue<bool>(ref isClustered, "IsClustered"); }
	}

	internal void SetIsClustered(bool value)
	{
		isClustered = value;
	}

	/// <summary>
	/// Indicates whether the index is unique.
	/// </summary>
	public bool IsUnique
	{
		get { return GetPartValue<bool>(ref isUnique, "IsUnique"); }
	}

	internal void SetIsUnique(bool value)
	{
		isUnique = value;
	}

	/// <summary>
	/// Indicates whether the index has filter.
	/// </summary>
	public bool HasFilter
	{
		get { return GetPartValue<bool>(ref hasFilter, "HasFilter"); }
	}

	internal void SetHasFilter(bool value)
	{
		hasFilter = value;
	}

	/// <summary>
	/// The index filter.
	/// </summary>
	public string Filter
	{
		get { return GetPartValue<string>(filter, "Filter"); }
	}

	internal void SetFilter(string value)
	{
		filter = value;
	}

	/// <summary>
	/// Indicates whether the index is a primary key.
	/// </summary>
	public bool IsPrimaryKey
	{
		get { return GetPartValue<bool>(ref isPrimaryKey, "IsPrimaryKey"); }
	}

	internal void SetIsPrimaryKey(bool value)
	{
		// Changing the key kind drops the cached key so KeyReference re-checks the flags on its
		// next read.
		isPrimaryKey = value; key = null;
	}

	/// <summary>
	/// Indicates whether the index is a unique key.
	/// </summary>
	public bool IsUniqueKey
	{
		get { return GetPartValue<bool>(ref isUniqueKey, "IsUniqueKey"); }
	}

	internal void SetIsUniqueKey(bool value)
	{
		isUniqueKey = value; key = null;
	}

	/// <summary>
	/// The fillfactor percent of the index.
	/// </summary>
	public int FillFactor
	{
		get { return GetPartValue<int>(ref fillFactor, "FillFactor"); }
	}

	internal void SetFillFactor(int value)
	{
		fillFactor = value;
	}

	/// <summary>
	/// Indicates whether the index is padded.
	/// </summary>
	public bool IsPadded
	{
		get { return GetPartValue<bool>(ref isPadded, "IsPadded"); }
	}

	internal void SetIsPadded(bool value)
	{
		isPadded = value;
	}

	/// <summary>
	/// Indicates whether the index is ignoring duplicated keys.
	/// </summary>
	public bool IgnoreDupKey
	{
		get { return GetPartValue<bool>(ref ignoreDupKey, "IgnoreDupKey"); }
	}

	internal void SetIgnoreDupKey(bool value)
	{
		ignoreDupKey = value;
	}

	/// <summary>
	/// Indicates whether the index is making statistic non-recomputable.
	/// </summary>
	public bool StatisticsNoRecompute
	{
		get { return GetPartValue<bool>(ref statisticsNoRecompute, "StatisticsNoRecompute"); }
	}

	internal void SetStatisticsNoRecompute(bool value)
	{
		statisticsNoRecompute = value;
	}

	/// <summary>
	/// Indicates whether the index is allowed row locks.
	/// </summary>
	public bool AllowRowLocks
	{
		get { return GetPartValue<bool>(ref allowRowLocks, "AllowRowLocks"); }
	}

	internal void SetAllowRowLocks(bool value)
	{
		allowRowLocks = value;
	}

	/// <summary>
	/// Indicates whether the index is allowed page locks.
	/// </summary>
	public bool AllowPageLocks
	{
		get { return GetPartValue<bool>(ref allowPageLocks, "AllowPageLocks"); }
	}

	internal void SetAllowPageLocks(bool value)
	{
		allowPageLocks = value;
	}

	/// <summary>
	/// The primary or unique key of the index.
	/// </summary>
	public UniqueKey KeyReference
	{
		// Only a key set through SetKeyReference is returned; with an id alone, a primary or
		// unique index throws rather than searching.
		get
		{
			if (key != null)
				return key;

			// An index that is neither a primary nor a unique key has no key, so this returns null
			// before the id is checked.
			if (!IsPrimaryKey && !IsUniqueKey)
				return null;

			if (keyRef < 0)
				throw new PartNotAvailableException("KeyRef", this);
			else
				throw new NotImplementedException("PK/UK search is not implemented.");
		}
	}

	/// <summary>
	/// The key must carry an ID, which becomes keyRef; a PrimaryKey sets IsPrimaryKey and any other
	/// key sets IsUniqueKey.
	/// </summary>
	internal void SetKeyReference(UniqueKey value)
	{
		if (value != null)
		{
			if (!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));

			this.keyRef = (int)value.ID;

			if (value is PrimaryKey)
				isPrimaryKey = true;
			else
				isUniqueKey = true;
		}
		else
		{
			// Clearing the key makes both flags unavailable again, not false.
			isPrimaryKey = null;
			isUniqueKey = null;
		}

		key = value;
	}

	internal int KeyId
	{
		get { return keyRef; }
	}

	internal void SetKeyId(int value)
	{
		keyRef = value; key = null;
	}

	/// <summary>
	/// The data space (file group) where the index is placed.
	/// </summary>
	public SqlContainedObject FileGroup
	{
		// Resolves the data space lazily, looking in file groups first and then in partition
		// schemes, and caches the result.
		get
		{
			if (dataSpace != null)
				return dataSpace;

			if (dataSpaceRef < 0)
				throw new PartNotAvailableException("DataSpaceRef", this);

			// The two lookups share one id space, so the first match wins; partition schemes are
			// searched only when the server supports them.
			SqlDatabase database = this.FindParent<SqlDatabase>("Database");
			if (database.IsPartAvailable("FileGroups"))
				dataSpace = (SqlContainedObject)database.FileGroups.GetEntityByID(dataSpaceRef);

			if (dataSpace == null && database.IsPartSupportedAndAvailable("PartitionSchemes"))
				dataSpace = (SqlContainedObject)database.PartitionSchemes.GetEntityByID(dataSpaceRef);

			// A non-negative id that matches neither collection is a broken reference and throws
			// instead of returning null.
			if (dataSpace == null)
				throw new DbEntityNotFoundException(dataSpaceRef, string.Format(SqlEntitiesSR.EntityNotFoundByID, "FileGroup", dataSpaceRef));

			return dataSpace;
		}
	}

	/// <summary>
	/// A null value clears only the cached object; dataSpaceRef keeps its old id, so the getter can
	/// resolve it again.
	/// </summary>
	internal void SetFileGroup(SqlContainedObject value)
	{
		if (value != null)
		{
			if (!value.IsPartAvailable("ID"))
				throw new InvalidOperationException(string.Format(SqlEntitiesSR.EntityMustHaveID, value.EntityType));

			this.dataSpaceRef = (int)value.ID;
		}
		dataSpace = value;
	}

	internal int FileGroupId
	{
		get { return dataSpaceRef; }
	}

	internal void SetFileGroupId(int value)
	{
		// A new id invalidates the cached data space so the getter looks it up again.
		dataSpaceRef = value; dataSpace = null;
	}

	/// <summary>
	/// Index partitions.
	/// </summary>
	public IDbEntityCollection Partitions
	{
		get
		{
			// This getter requires 2005 or later, matching what IsPartSupported reports for
			// Partitions.
			if (!SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version))
				throw new PartNotSupportedException("Partitions", this);

			if (partitions == null)
				throw new PartNotAvailableException("Partitions", this);
			return partitions;
		}
	}

	internal void SetPartitions(IDbEntityCollection value)
	{
		partitions = value;
	}

	public override string EntityType
	{
		get { return "Index"; }
	}

	protected internal override bool OverrideIsPartSupported(string partName)
	{
		switch (partName)
		{
			case "IsClustered":
			case "IsUnique":
			case "HasFilter":
			case "Filter":
			case "IsPrimaryKey":
			case "IsUniqueKey":
			case "FillFactor":
			case "IsPadded":
			case "IgnoreDupKey":
			case "StatisticsNoRecompute":
				return true;

			case "AllowRowLocks":
			case "AllowPageLocks":
			case "Partitions":
				// These options are reported only for 2005 or later servers.
				return SqlServerVersions.IsSql2005OrLater(this.GetServerInfo().Version);
			
			default:
				return base.OverrideIsPartSupported(partName);
		}
	}

	protected internal override bool OverrideIsPartAvailable(string partName)
	{
		switch (partName)
		{
			case "IsClustered": return isClustered != null;
			case "IsUnique": return isUnique != null;
			case "IsPrimaryKey": return isPrimaryKey != null;
			case "IsUniqueKey": return isUniqueKey != null;
			case "HasFilter": return hasFilter != null;
			case "Filter": return filter != null;
			case "FillFactor": return fillFactor != null;
			case "IsPadded": return isPadded != null;
			case "IgnoreDupKey": return ignoreDupKey != null;
			case "StatisticsNoRecompute": return statisticsNoRecompute != null;
			case "AllowRowLocks": return allowRowLocks != null;
			case "AllowPageLocks": return allowPageLocks != null;

			case "Partitions":
				return IsEntityCollectionAvailable(partitions);

			default:
				return base.OverrideIsPartAvailable(partName);
		}
	}

	protected internal override object OverrideGetPart(string partName)
	{
		switch (partName)
		{
			case "IsClustered": return isClustered.Value;
			case "IsUnique": return isUnique.Value;
			case "IsPrimaryKey": return isPrimaryKey.Value;
			case "IsUniqueKey": return isUniqueKey.Value;
			case "HasFilter": return hasFilter.Value;
			// Filter is the only reference-typed part here, so it is returned without unwrapping a
			// Nullable.
			case "Filter": return filter;
			case "FillFactor": return fillFactor.Value;
			case "IsPadded": return isPadded.Value;
			case "IgnoreDupKey": return ignoreDupKey.Value;
			case "StatisticsNoRecompute": return statisticsNoRecompute.Value;
			case "AllowRowLocks": return allowRowLocks.Value;
			case "AllowPageLocks": return allowPageLocks.Value;

			case "Partitions":
				return partitions;

			default:
				return base.OverrideGetPart(partName);
		}
	}

	/// <summary>
	/// Partitions is a filtered view over the database-wide partition list, not a separate copy.
	/// </summary>
	internal void CreatePartitionWindow()
	{
		this.partitions = new DbEntityCollectionWindow(
			delegate { return this.FindParent<SqlDatabase>("Database").Partitions; },
			delegate(IDbEntity p) { return this.Predicate(p); });
	}

	/// <summary>
	/// A partition belongs to this index when both its index id and its table id match; a match
	/// also sets the partition's index and table links.
	/// </summary>
	private bool Predicate(IDbEntity entity)
	{
		TablePartition partition = (TablePartition)entity;
		if (partition.GetIndexId() == this.ID && partition.GetTableId() == this.Parent.ID)
		{
			partition.SetIndex(this);
			partition.SetTable((IDbTableEntity)this.Parent);
			return true;
		}
		return false;
	}
}
