using Devart.DbEntities;

/// <summary>
/// Represents a table primary key.
/// </summary>
public sealed class PrimaryKey : UniqueKey
{
	/// <summary>
	/// A primary key behaves as a unique key and differs only in its type name.
	/// </summary>
	public override string EntityType
	{
		get { return "PrimaryKey"; }
	}
}
