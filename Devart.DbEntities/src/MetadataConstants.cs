namespace Devart.DbEntities
{
	/// <summary>
	/// Provides constants for the known DB entity parts.
	/// </summary>
	public static class CommonDbEntityParts
    {
		/// <summary>
		/// Represents a DB entity ID.
		/// </summary>
        public const string ID = "ID";
		/// <summary>
		/// Represents a DB entity name.
		/// </summary>
        public const string Name = "Name";
		/// <summary>
		/// Represents a parent of a DB entity.
		/// </summary>
        public const string Parent = "Parent";

		/// <summary>
		/// Represents a collection of columns of a DB entity.
		/// </summary>
		public const string Columns = "Columns";
		/// <summary>
		/// Represents a collection of indexes of a DB entity.
		/// </summary>
		public const string Indexes = "Indexes";
		/// <summary>
		/// Represents a collection of constraints of a DB entity.
		/// </summary>
		public const string Constraints = "Constraints";
		/// <summary>
		/// Represents a collection of databases of a DB entity.
		/// </summary>
		public const string Databases = "Databases";
		/// <summary>
		/// Represents a collection of tables of a DB entity.
		/// </summary>
		public const string Tables = "Tables";
		/// <summary>
		/// Represents a collection of view of a DB entity.
		/// </summary>
		public const string Views = "Views";
		/// <summary>
		/// Represents a collection of synonyms of a DB entity.
		/// </summary>
		public const string Synonyms = "Synonyms";
		/// <summary>
		/// Represents a collection of triggers of a DB entity.
		/// </summary>
		public const string Triggers = "Triggers";
		/// <summary>
		/// Represents a collection of schemas of a DB entity.
		/// </summary>
		public const string Schemas = "Schemas";
		/// <summary>
		/// Represents a collection of users of a DB entity.
		/// </summary>
		public const string Users = "Users";

		/// <summary>
		/// Represents a value of a DB entity.
		/// </summary>
		public const string Value = "Value";
		/// <summary>
		/// Represents a sort order of a DB entity.
		/// </summary>
		public const string SortOrder = "SortOrder";
		/// <summary>
		/// Represents a definition of a DB entity.
		/// </summary>
		public const string Definition = "Definition";
		/// <summary>
		/// Represents an expression of a DB entity.
		/// </summary>
		public const string Expression = "Expression";
		/// <summary>
		/// Represents a nullability of a DB entity.
		/// </summary>
		public const string IsNullable = "IsNullable";
		/// <summary>
		/// Represents a scale of a DB entity.
		/// </summary>
		public const string Scale = "Scale";
		/// <summary>
		/// Represents a precision of a DB entity.
		/// </summary>
		public const string Precision = "Precision";
		/// <summary>
		/// Represents a collation of a DB entity.
		/// </summary>
		public const string CollationName = "CollationName";
	}

	/// <summary>
	/// Provides constants for the known DB entity types.
	/// </summary>
	public static class CommonDbEntityTypes
    {
		/// <summary>
		/// Represents a server.
		/// </summary>
		public const string Server = "Server";
		/// <summary>
		/// Represents a database.
		/// </summary>
		public const string Database = "Database";
		/// <summary>
		/// Represents a user.
		/// </summary>
		public const string User = "User";
		/// <summary>
		/// Represents a schema.
		/// </summary>
		public const string Schema = "Schema";
		/// <summary>
		/// Represents a table.
		/// </summary>
		public const string Table = "Table";
		/// <summary>
		/// Represents a view.
		/// </summary>
		public const string View = "View";
		/// <summary>
		/// Represents a synonym.
		/// </summary>
		public const string Synonym = "Synonym";
		/// <summary>
		/// Represents a column.
		/// </summary>
		public const string Column = "Column";
		/// <summary>
		/// Represents a primary key constraint.
		/// </summary>
		public const string PrimaryKey = "PrimaryKey";
		/// <summary>
		/// Represents a unique key constraint.
		/// </summary>
		public const string UniqueKey = "UniqueKey";
		/// <summary>
		/// Represents a foreign key constraint.
		/// </summary>
		public const string ForeignKey = "ForeignKey";
		/// <summary>
		/// Represents a check constraint.
		/// </summary>
		public const string CheckConstraint = "CheckConstraint";
		/// <summary>
		/// Represents an index.
		/// </summary>
		public const string Index = "Index";
		/// <summary>
		/// Represents a parameter.
		/// </summary>
		public const string Parameter = "Parameter";
	}
}
