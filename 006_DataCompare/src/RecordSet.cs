using System;
using Devart.DataCompare;
using System.Collections.Generic;
using Devart.Compare;

  /// <summary>
  /// Comparison state for one table pair; disposing releases both sides' readers.
  /// </summary>
  internal sealed class ComparePair : IDisposable
  {
    internal IPair pair;
    internal PairSide sourceState;
    internal PairSide targetState;
    internal TableCompareResult pairComparer;
    internal ProgressInfo stats;
    internal volatile bool finished;
    internal int rowIndex;
    internal int blockIndex;
    internal int startRow;
    internal int endRow;
    internal List<IPair> pendingPairs;
    internal ValueComparer[] valueComparers;
    internal DataSynchronizer result;

    internal ComparePair(IPair tablePair)
    {
      this.pair = tablePair;
      this.pairComparer = new TableCompareResult(tablePair);
      this.stats = new ProgressInfo();
      this.sourceState = new PairSide();
      this.targetState = new PairSide();
    }

    public void Dispose()
    {
      if (this.sourceState != null)
      {
        this.sourceState.Dispose();
        this.sourceState = null;
      }
      if (this.targetState != null)
      {
        this.targetState.Dispose();
        this.targetState = null;
      }
    }
  }

  /// <summary>
  /// Per-side reader state; lastRecordIndex is -1 until a row count is known.
  /// </summary>
  internal sealed class PairSide : IDisposable
  {
    internal TableDescriptor cache;
    internal TableSourceBase reader;
    internal RecordSerializer serializer;
    internal ValueComparer[] comparers;
    internal long lastRecordIndex;
    internal int bufferIndex;
    internal int columnCount;
    internal int[] offsets;
    internal int[] sizes;
    internal long position;

    internal PairSide()
    {
      lastRecordIndex = -1;
    }

    public void Dispose()
    {
      if (reader != null)
      {
        reader.Dispose();
        reader = null;
      }
    }
  }
