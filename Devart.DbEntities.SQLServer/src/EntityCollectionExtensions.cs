/*
 * Finds an entity in a collection by name, comparing names as the owning database's collation
 * would. FindByName takes the culture and comparison options from the database above the first
 * item. It then parses the requested name into a schema part and a name part. It returns the first
 * entity whose name matches, and for tables and views whose schema matches too.
 */
using System;
using System.Globalization;

using Devart.DbEntities;
using Devart.DbEntities.SQLServer;

// Extension methods to find a child entity by its name.
	public static class EntityCollectionExtensions
	{						
		public static IDbEntity FindEntityByName(this IDbEntityCollection collection, string name)
		{
			return collection.FindByName<IDbEntity>(name);
		}

		public static T FindByName<T>(this IDbEntityCollection collection, string objectName) where T : IDbEntity
		{
			// Both null and empty names are rejected with ArgumentNullException.
			if (string.IsNullOrEmpty(objectName))
				throw new ArgumentNullException("objectName");

			if (collection.Count == 0)
				return default(T);

			CultureInfo ci; CompareOptions co;
			// The options come from the first item's database and are then applied to every item
			// in the collection.
			GetCultureAndCompareOptions(collection[0], out ci, out co);

			string uname, schemaName;
			NameParser.ParseIdentifier(objectName, out schemaName, out uname);
			
			return (T)collection.Find(delegate(IDbEntity entity)
				{
					if (!entity.IsPartSupported("Name") || !entity.IsPartAvailable("Name"))
						return false;
						
					string name = entity.Name;
					
					string entitySchemaName = null;
					// Only tables and views have their schema checked; for any other entity type
					// only the name is compared.
					switch (entity.EntityType)
					{
						case "Table":
							entitySchemaName = ((SqlTable)(entity)).GetSchemaName();
							break;
						case "View":
							entitySchemaName = ((ViewEntity)(entity)).GetSchemaName();
							break;
					}

					int comparison = 0;
					if (entitySchemaName != null)
						comparison = ci.CompareInfo.Compare(entitySchemaName, schemaName, co);

					if (comparison == 0)
						comparison = ci.CompareInfo.Compare(name, uname, co);

					return comparison == 0;
				});
		}
		
		private static void GetCultureAndCompareOptions(IDbEntity item, out CultureInfo ci, out CompareOptions co)
		{
			SqlDatabase db = null;
			// Climbs Parent links until a SqlDatabase is found or an item has no available Parent;
			// with no database or collation name, the invariant culture and exact comparison
			// apply.
			while (item != null && db == null)
			{
				db = item as SqlDatabase;
				if (!item.IsPartAvailable("Parent"))
					break;
				item = item.Parent;
			}

			Collation collation = null;
			if (db != null && db.IsPartAvailable("CollationName") && !string.IsNullOrEmpty(db.CollationName))
				collation = Collation.GetOrCreate(db.CollationName);

			ci = CultureInfo.InvariantCulture;
			co = CompareOptions.None;
			if (collation != null)
			{
				try
				{
					// Each insensitivity adds an ignore flag; a collation insensitive only to case
					// gives IgnoreCase alone, so "Orders" and "ORDERS" match.
					if (!collation.IsCaseSensitive)
						co |= CompareOptions.IgnoreCase;
					if (!collation.IsAccentSensitive)
						co |= CompareOptions.IgnoreNonSpace;
					if (!collation.IsKanaSensitive)
						co |= CompareOptions.IgnoreKanaType;
					if (!collation.IsWidthSensitive)
						co |= CompareOptions.IgnoreWidth;

					// If this throws, the empty catch keeps the flags already set and leaves the
					// invariant culture.
					ci = CultureInfo.GetCultureInfo(collation.Lcid);
				}
				catch
				{
				}
			}
		}
	}
