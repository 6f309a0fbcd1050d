/*
 * Describes one table in a comparison: its qualified name, its entity, an optional parent and
 * alias, the columns to read with their sort settings, and an optional row filter. The constructor
 * rejects a null table or an empty name and starts with no columns.
 */
using System;
using System.Collections.Generic;
using Devart.DbEntities;

namespace Devart.DataCompare
{
	internal sealed class TableDescriptor
	{
		internal readonly string QualifiedName;

		internal readonly IDbTableEntity Table;

		internal IDbEntity Parent;

		internal readonly List<ColumnSortSpec> Columns;

		internal readonly string Alias;

		/// <summary>
		/// Condition of the WHERE clause, or null to read every row.
		/// </summary>
		internal string Restriction;

		internal TableDescriptor(string qualifiedName, IDbTableEntity table, IDbEntity parent, string alias)
		{
			if (table == null)
			{
				throw new ArgumentNullException("table");
			}
			if (string.IsNullOrEmpty(qualifiedName))
			{
				throw new ArgumentNullException("qualifiedName");
			}
			this.QualifiedName = qualifiedName;
			this.Table = table;
			this.Alias = alias;
			this.Parent = parent;
			this.Columns = new List<ColumnSortSpec>();
		}
	}
}
