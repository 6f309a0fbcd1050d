using System.Data.SqlClient;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Connections of a live database that scripts run on and data is read from. A connection from
  /// GetConnection goes back through ReleaseConnection; a secondary one, used for a long read
  /// beside it, goes back through FreeSecondaryConnection.
  /// </summary>
  public interface ISqlScriptTarget
  {
    SqlServerVersionInfo ServerInfo { get; }

    SqlConnection GetConnection();

    /// <summary>
    /// A new, closed connection to another database of the same server.
    /// </summary>
    SqlConnection GetConnection(string initialDatabase);

    void ReleaseConnection(SqlConnection connection);

    SqlConnection GetSecondaryConnection();

    void FreeSecondaryConnection(SqlConnection connection);
  }
}
