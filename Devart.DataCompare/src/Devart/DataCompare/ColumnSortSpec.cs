using System;
using Devart.DbEntities;

namespace Devart.DataCompare
{
	/// <summary>
	/// A column taking part in the ordered read, with its sort direction and optional length limit.
	/// </summary>
	internal sealed class ColumnSortSpec
	{
		internal readonly string QualifiedName;

		internal readonly IDbEntity Column;

		internal readonly int Ordinal;

		internal SortOrder Order;

		internal string Alias;

		internal int? MaxLength;

		internal long Position;

		/// <summary>
		/// What the select list reads from the column: 0 the value, else a property of it (its
		/// length, a sql_variant property or the FILESTREAM path).
		/// </summary>
		internal int Type;

		/// <summary>
		/// SQL type the value is cast to, or null to read it as it is.
		/// </summary>
		internal int? ResultType;

		/// <summary>
		/// Collation the column is ordered by, or null for its own.
		/// </summary>
		internal string Collate;

		/// <summary>
		/// Defaults to no sort order, no length limit, position -1 and no alias.
		/// </summary>
		internal ColumnSortSpec(string qualifiedName, IDbEntity column, int ordinal) : this(qualifiedName, column, ordinal, SortOrder.NotApplicable, null, -1L, null)
		{
		}

		internal ColumnSortSpec(string qualifiedName, IDbEntity column, int ordinal, SortOrder order, int? maxLength, long position, string alias)
		{
			if (column == null)
			{
				throw new ArgumentNullException("column");
			}
			// An empty name is rejected the same way as null.
			if (string.IsNullOrEmpty(qualifiedName))
			{
				throw new ArgumentNullException("qualifiedName");
			}
			this.QualifiedName = qualifiedName;
			this.Column = column;
			this.Ordinal = ordinal;
			this.MaxLength = maxLength;
			this.Position = position;
			this.Order = order;
			this.Alias = alias;
		}
	}
}
