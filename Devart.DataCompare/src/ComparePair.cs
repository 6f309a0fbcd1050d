/*
 * Holds the per-table state of one comparison: the table pair, its result and progress, key-column
 * data and a synchronizer, plus one PairSide each for source and target with its reader command,
 * serializer, offsets and row count. Disposing the pair disposes both sides, and each side
 * disposes its command.
 */
using System;
using Devart.DataCompare;
using System.Collections.Generic;
using Devart.Compare;

  internal sealed class ComparePair : IDisposable
  {
    internal IPair Pair;
    internal PairSide Source;
    internal PairSide Target;
    internal TableCompareResult Result;
    internal ProgressInfo Progress;
    /// <summary>
    /// Volatile so a value written on one thread is seen by another thread's next read without a
    /// lock.
    /// </summary>
    internal volatile bool IsCancelRequested;
    internal int ColumnsTotalCount;
    internal int ColumnsIndexCount;
    internal int ColumnsCompareCount;
    internal int ColumnsOtherCount;
    internal List<IPair> KeyIndexColumns;
    internal ValueComparer[] KeyColumnComparers;
    internal DataSynchronizer Synchronizer;

    internal ComparePair(IPair tablePair)
    {
      this.Pair = tablePair;
      this.Result = new TableCompareResult(tablePair);
      this.Progress = new ProgressInfo();
      this.Source = new PairSide();
      this.Target = new PairSide();
    }

    /// <summary>
    /// Each side is nulled after disposal so a second call does nothing; Result, Progress and
    /// Synchronizer are left untouched.
    /// </summary>
    public void Dispose()
    {
      if (this.Source != null)
      {
        this.Source.Dispose();
        this.Source = null;
      }
      if (this.Target != null)
      {
        this.Target.Dispose();
        this.Target = null;
      }
    }
  }

  /// <summary>
  /// Per-side reader state; RowCount is -1 until a row count is known.
  /// </summary>
  internal sealed class PairSide : IDisposable
  {
    internal TableDescriptor Query;
    internal TableSourceBase Command;
    internal RecordSerializer Serializer;
    internal ValueComparer[] UniqueComparers;
    internal long RowCount;
    internal int DataSize;
    internal int AllSharedSize;
    internal int[] OrderByOffsets;
    internal int[] CompareOffsets;
    internal long ExecuteReaderWork;

    internal PairSide()
    {
      RowCount = -1;
    }

    public void Dispose()
    {
      if (Command != null)
      {
        Command.Dispose();
        Command = null;
      }
    }
  }
