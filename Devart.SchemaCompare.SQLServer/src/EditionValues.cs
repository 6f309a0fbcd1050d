/*
 * Edition constants that choose the Azure or non-Azure form of generated statements.
 */
using Devart.DbEntities.SQLServer;

internal static class EditionValues
{
  internal const SqlServerEditions Azure = SqlServerEditions.Azure;
  internal const SqlServerEditions OnPremise = SqlServerEditions.DataCenter;
}
