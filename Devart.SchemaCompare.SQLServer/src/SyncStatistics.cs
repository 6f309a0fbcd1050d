/*
 * Progress snapshot of a sync: policy, the action list, the last action reached, processed and
 * total bytes, and a progress value. Setters are internal, so only this assembly fills it in.
 */
using System.Collections.Generic;

public sealed class SyncStatistics
{
  private SyncOperation _policy;
  private IList<ScriptAction> _items;
  private ScriptAction _lastItem;
  private long _processedBytes;
  private long _totalBytes;
  private float _progress;

  public SyncOperation Policy
  {
    get { return this._policy; }
    internal set { this._policy = value; }
  }

  public IList<ScriptAction> Items
  {
    get { return this._items; }
    internal set { this._items = value; }
  }

  public ScriptAction LastItem
  {
    get { return this._lastItem; }
    internal set { this._lastItem = value; }
  }

  public long ProcessedBytes
  {
    get { return this._processedBytes; }
    internal set { this._processedBytes = value; }
  }

  public long TotalBytes
  {
    get { return this._totalBytes; }
    internal set { this._totalBytes = value; }
  }

  /// <summary>
  /// Stored as assigned; it is not computed here from ProcessedBytes and TotalBytes.
  /// </summary>
  public float Progress
  {
    get { return this._progress; }
    internal set { this._progress = value; }
  }
}
