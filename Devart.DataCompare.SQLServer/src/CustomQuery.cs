/*
 * Describes a user-written SQL query as a database entity with two parts, Definition and Columns.
 * The properties read their fields through GetPartValue under those part names. The three Override
 * methods report the same two names as supported, check whether they are available and return the
 * raw field, and they hand every other name to DbEntity. Refresh attaches the query to a database
 * and asks the live data source to reload it.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

namespace Devart.DataCompare.SQLServer
{

	/// <summary>
	/// Represents a custom query in a SQL Server database.
	/// </summary>
	public sealed class CustomQuery : DbEntity, IDbTableEntity
	{
		public static readonly string CustomQueryEntityType = "CustomQuery";

		/// <summary>
		/// The query definition.
		/// </summary>
		private string definition = string.Empty;

		private IDbEntityCollection columns;

		public CustomQuery()
			: base()
		{
		}

		/// <summary>
		/// Gets a EntityType property of the DbObject entity.
		/// </summary>
		public override string EntityType
		{
			get
			{
				return CustomQueryEntityType;
			}
		}

		protected internal override bool IsIDSupported
		{
			get
			{
				return false;
			}
		}

		public void Refresh(SqlLiveDbDataSource dbSource, SqlDatabase database)
		{
			// Parent is assigned before the reload, so the query already belongs to database when
			// RefreshCustomQueries receives it.
			Parent = database;
			dbSource.RefreshCustomQueries(database, new CustomQuery[] { this });
		}

		public IDbEntityCollection Columns
		{
			get
			{
				// The part name must match the strings in the Override switches below, because the
				// getter goes through GetPartValue instead of returning the field.
				return GetPartValue<IDbEntityCollection>(columns, "Columns");
			}
			internal set
			{
				columns = value;
			}
		}

		public IDbEntityCollection Indexes
		{
			get
			{
				return null;
			}
		}

		public string Definition
		{
			get
			{
				return GetPartValue<string>(definition, "Definition");
			}
			set
			{
				// Rejecting null keeps definition non-null, and when it is never set it stays the
				// empty string.
				if (value == null)
					throw new ArgumentNullException("value");
				definition = value;
			}
		}

		protected internal override bool OverrideIsPartSupported(string partName)
		{
			switch (partName)
			{
				case "Definition":
				case "Columns":
					return true;
			}
			return base.OverrideIsPartSupported(partName);
		}

		protected internal override bool OverrideIsPartAvailable(string partName)
		{
			switch (partName)
			{
				case "Definition":
					return IsPartValueAvailable(definition, partName);
				case "Columns":
					return IsPartValueAvailable(columns, partName);
			}

			return base.OverrideIsPartAvailable(partName);
		}

		protected internal override object OverrideGetPart(string partName)
		{
			switch (partName)
			{
				case "Definition":
					return definition;
				case "Columns":
					return columns;
			}
			return base.OverrideGetPart(partName);
		}
	}
}
