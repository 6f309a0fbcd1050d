using System;

namespace Devart.DataCompare
{
  internal interface IRecordReaderFactory
  {
    /// <summary>
    /// Called only when the pair's state is Complete.
    /// </summary>
    IRecordReader CreateReader(TableCompareResult pair, IDataCache dataCache, RecordReaderKind kind, bool cursorKnown);
  }

  #region IRecordReader

  public interface IRecordReader : IDisposable
  {
    /// <summary>
    /// Returns false once no records remain.
    /// </summary>
    bool Advance();
    /// <summary>
    /// Can be set to move the reader to a record directly.
    /// </summary>
    long Position { get; set; }
    long Count { get; }
  }

  #endregion

  #region IValueReader

  public interface IValueReader
  {
    int FieldCount { get; }
    bool IsNull(int index);
    object GetValue(int index);
    long GetLength(int index);
    System.IO.Stream GetStream(int index);
  }

  #endregion

  #region IOneSideRecordReader

  /// <summary>
  /// Represents a record reader over a source-only or a target-only table.
  /// </summary>
  public interface IOneSideRecordReader : IRecordReader, IValueReader
  {
    /// <summary>
    /// Checked separately from IValueReader.IsNull.
    /// </summary>
    bool HasValue(int index);
  }

  #endregion

  #region ITwoSideRecordReader

  /// <summary>
  /// Represents a record reader over an intersected table.
  /// </summary>
  public interface ITwoSideRecordReader : IRecordReader
  {
    /// <summary>
    /// Source and Target read the two sides of the current matched record.
    /// </summary>
    IValueReader Source { get; }
    IValueReader Target { get; }
    /// <summary>
    /// Tells, for the current record, whether this column's value differs between the two sides.
    /// </summary>
    bool IsColumnDifferent(int index);
  }
  #endregion

  #region RecordReaderKind

  /// <summary>
  /// Specifies what type of data to retrive with a record reader.
  /// </summary>
  public enum RecordReaderKind
  {
    /// <summary>
    /// Retrieves all equal records of intersected tables.
    /// </summary>
    Equal = 0,
    Different = 1,
    /// <summary>
    /// Retrieves all records that are present in the source table only.
    /// </summary>
    SourceOnly = 2,
    /// <summary>
    /// Retrieves all records that are absent in the source table.
    /// </summary>
    TargetOnly = 3,
    Incompatible = 4,
  }

  #endregion
}
