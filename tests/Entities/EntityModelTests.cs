/*
 * Exercises the entity model through the SQL Server version given to SetServerInfo. Each test
 * builds an entity, sets a version and checks which versions it accepts, which parts it supports,
 * and how snapshot state, ID lookup and bracketed-name parsing behave.
 */
using System;
using Devart.DbEntities;
using Devart.DbEntities.SQLServer;
using Xunit;

namespace Tests.Entities
{
	public class EntityModelTests
	{
		/// <summary>
		/// Every test server is Standard edition, so only the version string varies between cases.
		/// </summary>
		private static SqlServerVersionInfo Server(string version)
		{
			return new SqlServerVersionInfo(new Version(version), SqlServerEditions.Standard);
		}

		[Fact]
		public void SetServerInfo_AcceptsSql2012AndRejectsNewerServers()
		{
			Sequence sequence = new Sequence();
			sequence.SetServerInfo(Server("11.0.3000.0"));
			Assert.Equal(new Version("11.0.3000.0"), sequence.GetServerInfo().Version);

			ArgumentException error = Assert.Throws<ArgumentException>(() => sequence.SetServerInfo(Server("12.0.2000.0")));
			Assert.Contains("11.0.65535.65535", error.Message);
			// A rejected version leaves the previous server info in place.
			Assert.Equal(new Version("11.0.3000.0"), sequence.GetServerInfo().Version);
		}

		[Fact]
		public void SetServerInfo_RejectsServerBelowTheEntityMinimum()
		{
			// Below the entity's range, the test checks only that the error message names the
			// entity type, Sequence.
			ArgumentException error = Assert.Throws<ArgumentException>(() => new Sequence().SetServerInfo(Server("10.50.1600.1")));
			Assert.Contains("Sequence", error.Message);
		}

		[Fact]
		public void VersionGatedPartIsSupportedOnlyFromSql2005()
		{
			Login login = new Login();
			login.SetServerInfo(Server("8.0.2039.0"));
			Assert.False(login.IsPartSupported("Credential"));
			Assert.True(login.IsPartSupported("SID"));

			// Raising the server from 8.0 to 9.0 makes Credential supported, yet it stays
			// unavailable until SetCredential gives it a value, so supported and available are
			// separate checks.
			login.SetServerInfo(Server("9.0.1399.0"));
			Assert.True(login.IsPartSupported("Credential"));
			Assert.False(login.IsPartAvailable("Credential"));
			login.SetCredential("cred");
			Assert.Equal("cred", login.GetPart("Credential"));
		}

		[Fact]
		public void DatabaseIsSnapshotOnlyWithASourceDatabase()
		{
			SqlDatabase database = new SqlDatabase();
			database.SetServerInfo(Server("10.50.1600.1"));
			// A source ID of 0 counts as no source, while an ID of 5 makes the database a
			// snapshot.
			database.SetSnapshotSourceId(0);
			Assert.False(database.IsSnapshot);
			database.SetSnapshotSourceId(5);
			Assert.True(database.IsSnapshot);
		}

		[Fact]
		public void DuplicateIDsFailEveryLookup()
		{
			DbEntityCollection collection = new DbEntityCollection { IsReadOnly = false };
			// ID 5 is added twice. Looking up 7, which is unique, still throws, and an identical
			// second call throws again, so the duplicate breaks lookups of other IDs too.
			foreach (long id in new long[] { 5, 7, 5 })
				collection.Add(new Login { ID = id });
			Assert.Throws<InvalidOperationException>(() => collection.GetEntityByID(7));
			Assert.Throws<InvalidOperationException>(() => collection.GetEntityByID(7));
		}

		[Theory]
		[InlineData("[dbo].[My.Table]]x]", "dbo", "My.Table]x")]
		[InlineData("Orders", null, "Orders")]
		public void ParseIdentifier_SplitsBracketedTwoPartNames(string identifier, string schema, string name)
		{
			string parsedSchema, parsedName;
			NameParser.ParseIdentifier(identifier, out parsedSchema, out parsedName);
			Assert.Equal(schema, parsedSchema);
			Assert.Equal(name, parsedName);
		}
	}
}
