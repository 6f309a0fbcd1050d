using Devart.DbEntities;

namespace Devart.DataCompare.SQLServer
{
  /// <summary>
  /// Represents an information for creating an ORDER BY condition in a query on a Microsoft SQL database table.
  /// </summary>
  internal struct DataCompareSqlOrderColumn
  {
    /// <summary>
    /// Immutable after construction, so a copy handed out cannot change the ORDER BY that a query
    /// was built with.
    /// </summary>
    private string _name;
    private SortOrder _order;
    private int _number;

    internal string Name
    {
      get { return _name; }
    }

    internal SortOrder Order
    {
      get { return _order; }
    }

    /// <summary>
    /// Position of the column in the SELECT list, which lets a sort entry be matched to a value
    /// read from the result set.
    /// </summary>
    internal int Number
    {
      get { return _number; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="DataCompareSqlOrderColumn"/> structure, using the specified column name, sort order and column number in SELECT operator.
    /// </summary>
    /// <param name="name">The quoted name of the column.</param>
    /// <param name="order">The sort order for the specified column.</param>
    /// <param name="number">The number of the column in SELECT statement.</param>
    internal DataCompareSqlOrderColumn(string name, SortOrder order, int number)
    {
      _name = name;
      _order = order;
      _number = number;
    }
  }
}
