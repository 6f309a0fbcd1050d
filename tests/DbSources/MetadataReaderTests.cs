/*
 * Checks two parts of SqlServerDbSource without a server. The private RewriteAsCount is reached by
 * reflection on a fresh instance. The SqlServerVersions rules are each probed with versions just
 * below and just above a boundary.
 */
using System;
using System.Reflection;
using Xunit;

namespace Tests.DbSources
{
  public class CountRewriteTests
  {
    // CountRows runs the catalog query rewritten by the private RewriteAsCount.
    private static string RewriteAsCount(string sql)
    {
      // Instance | NonPublic finds only a non-public instance method, so the call needs a new
      // SqlServerDbSource as its target.
      MethodInfo method = typeof(SqlServerDbSource).GetMethod("RewriteAsCount", BindingFlags.Instance | BindingFlags.NonPublic);
      return (string)method.Invoke(new SqlServerDbSource(), new object[] { sql });
    }

    [Fact]
    public void SelectListBecomesCountAndOrderByIsDropped()
    {
      // The select list becomes COUNT(*) and the line break before FROM turns into a space. The
      // ORDER BY line is removed, but the line break that ended the line before it stays.
      Assert.Equal("SELECT COUNT(*) FROM sysusers WHERE uid > 0\r\n",
        RewriteAsCount("SELECT uid, name\r\nFROM sysusers WHERE uid > 0\r\nORDER BY name ASC"));
    }

    [Fact]
    public void EachUnionBranchGetsItsOwnCount()
    {
      // Each SELECT of the UNION is rewritten on its own. The trailing ORDER BY 2 goes with the
      // last branch, which it follows.
      Assert.Equal("SELECT COUNT(*) FROM sys.sql_modules sm\r\nUNION\r\nSELECT COUNT(*) FROM sys.xml_schema_collections x\r\n",
        RewriteAsCount("SELECT sm.[definition], sm.[object_id]\r\nFROM sys.sql_modules sm\r\nUNION\r\nSELECT x.name, x.xml_collection_id\r\nFROM sys.xml_schema_collections x\r\nORDER BY 2"));
    }
  }

  public class ServerVersionTests
  {
    [Fact]
    public void OnlyTheFirstAzureReleaseIsAzureByVersion()
    {
      // Guards the statistics loaders that throw NotImplementedException on Azure.
      Assert.True(SqlServerVersions.IsAzure(new Version(10, 25, 9200)));
      // Version 10.25 counts as Azure, while 11.0 and 10.50 do not, so a later Azure server is not
      // recognised from its version alone.
      Assert.False(SqlServerVersions.IsAzure(new Version(11, 0, 2100)));
      Assert.False(SqlServerVersions.IsAzure(new Version(10, 50, 1600)));
    }

    [Fact]
    public void PartitionsFrom2005AndDataCompressionFrom2008()
    {
      // Partitions start at major version 9. Data compression is lacking on 9.0 and present from
      // 10.0.
      Assert.False(SqlServerVersions.SupportsPartitions(new Version(8, 0, 2039)));
      Assert.True(SqlServerVersions.SupportsPartitions(new Version(9, 0, 1399)));
      Assert.True(SqlServerVersions.LacksDataCompression(new Version(9, 0, 4035)));
      Assert.False(SqlServerVersions.LacksDataCompression(new Version(10, 0, 1600)));
    }
  }
}
