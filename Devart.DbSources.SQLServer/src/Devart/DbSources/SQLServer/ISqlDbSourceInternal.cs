namespace Devart.DbSources.SQLServer
{
  /// <summary>
  /// This interface implemented in the <see cref="SqlServerDbSource"/> class. 
  /// </summary>
  internal partial interface ISqlDbSourceInternal
  {
  }
}
