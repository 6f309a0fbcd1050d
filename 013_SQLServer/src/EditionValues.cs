using Devart.DbEntities.SQLServer;

/// <summary>
/// Edition values used to tell Azure targets from on-premise ones.
/// </summary>
internal static class EditionValues
{
  internal const SqlServerEditions Azure = (SqlServerEditions) 14;
  internal const SqlServerEditions OnPremise = (SqlServerEditions) 9;
}
