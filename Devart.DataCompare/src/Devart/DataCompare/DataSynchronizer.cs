/*
 * Merges two record streams, left (source) and right (target), that arrive sorted by the same key
 * columns, and classifies each step as identical, different, source-only, target-only or
 * incompatible. Merge first builds a per-column plan and binds every ValueComparer to the shared
 * MergeContext and the pinned record buffers. It then walks both producers like a sorted-list
 * merge: keys decide which side advances, and value columns are compared only when all keys match.
 * Rows of each outcome are written to their own cache stream, logged through a PackedIndexWriter
 * and counted, each only when outputFlags or statisticsFlags select it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Devart.DbEntities;

namespace Devart.DataCompare
{
	internal sealed class DataSynchronizer
	{
		/// <summary>
		/// Per-column plan built once at the start of Merge and read for every row: null-bit
		/// positions on each side, the bound comparer, and which lists and bitmaps the column
		/// feeds.
		/// </summary>
		private sealed class ColumnInfo
		{
			public int Index;

			public bool HasChange;

			/// <summary>
			/// Bit in the left null bitmap, or negative when the left record keeps no null bit for
			/// this column; RightPosition is the same for the right record.
			/// </summary>
			public int LeftPosition;

			public int RightPosition;

			public ValueComparer Comparer;

			public bool Descending;

			/// <summary>
			/// Set for the last extraCount columns, which are never compared but are still
			/// finalized and counted in the statistics.
			/// </summary>
			public bool IsTrailing;

			/// <summary>
			/// Bit in the change bitmap, equal to the value slot; -1 for keys and trailing columns.
			/// </summary>
			public int SourceIndex;

			/// <summary>
			/// Bit in the incompatibility bitmap: the column index for non-trailing fixed-size
			/// columns, -1 otherwise.
			/// </summary>
			public int KeyIndex;

			public bool LeftEnabled;

			public bool RightEnabled;

			/// <summary>
			/// True when the comparer reports IsFixedSize; only these columns may return a Strict
			/// result, any other column makes Merge throw.
			/// </summary>
			public bool IsKeyColumn;

			public SizeCounters Stats;
		}

		/// <summary>
		/// Outcome for the current row pair: Equal advances both sides, SourceOnly and Incompatible
		/// advance the left side, TargetOnly advances the right.
		/// </summary>
		private enum MatchKind
		{
			Equal,
			SourceOnly,
			TargetOnly,
			Incompatible
		}

		/// <summary>
		/// Columns are ordered keys first, then compared value columns, then extraCount trailing
		/// columns; totalCount is their sum.
		/// </summary>
		private int keyCount;

		private int valueCount;

		private int extraCount;

		private int totalCount;

		private IList<SortOrder> sortOrders;

		private IDataCache dataCache;

		private RecordProducer leftProducer;

		private RecordProducer rightProducer;

		private ValueComparer[] comparers;

		private RecordFlags outputFlags;

		private RecordFlags statisticsFlags;

		private PairStatistics statistics;

		private ProgressInfo progress;

		private MergeContext context;

		/// <summary>
		/// Volatile so that a Cancel call from another thread is seen by the merge loop without
		/// locking.
		/// </summary>
		private volatile bool cancelled;

		public DataSynchronizer(int keyCount, int valueCount, int extraCount, IDataCache dataCache, RecordProducer leftProducer, RecordProducer rightProducer, ValueComparer[] comparers, IList<SortOrder> sortOrders, ValueComparer[] sourceComparers, ValueComparer[] targetComparers, RecordFlags outputFlags, RecordFlags statisticsFlags, PairStatistics statistics, ProgressInfo progress)
		{
			this.keyCount = keyCount;
			this.valueCount = valueCount;
			this.extraCount = extraCount;
			this.totalCount = keyCount + valueCount + extraCount;
			this.dataCache = dataCache;
			this.leftProducer = leftProducer;
			this.rightProducer = rightProducer;
			this.comparers = comparers;
			this.sortOrders = sortOrders;
			this.outputFlags = outputFlags;
			this.statisticsFlags = statisticsFlags;
			this.statistics = statistics;
			this.progress = progress;
			this.context = new MergeContext();
		}

		/// <summary>
		/// Also flags the shared context, so bound comparers can see the cancellation during their
		/// own work.
		/// </summary>
		public void Cancel()
		{
			this.cancelled = true;
			this.context.Cancelled = true;
		}

		/// <summary>
		/// Runs the whole comparison in one call. Output streams are created on first use, so an
		/// outcome with no rows leaves no stream, and every stream that was opened is closed on
		/// exit.
		/// </summary>
		public unsafe void Merge()
		{
			RecordSerializer leftSerializer = this.leftProducer.GetSerializer();
			RecordSerializer rightSerializer = this.rightProducer.GetSerializer();
			RecordLayout leftLayout = leftSerializer.layout;
			RecordLayout rightLayout = rightSerializer.layout;
			ColumnInfo[] keyColumns = new ColumnInfo[this.keyCount];
			ColumnInfo[] valueColumns = new ColumnInfo[this.valueCount];
			ColumnInfo[] allColumns = new ColumnInfo[this.totalCount];
			List<ColumnInfo> compatibilityList = new List<ColumnInfo>();
			List<ColumnInfo> finalizeList = new List<ColumnInfo>();
			this.statistics.columns = new SizeCounters[this.totalCount];
			// Builds the plan: keys get their sort direction, value columns get their slot, and
			// each column is placed in the finalize and compatibility lists.
			for (int index = 0; index < this.comparers.Length; index++)
			{
				ColumnDescriptor leftColumn = leftLayout.columns[leftSerializer.columns[index].columnIndex];
				ColumnDescriptor rightColumn = rightLayout.columns[rightSerializer.columns[index].columnIndex];
				ColumnInfo info = new ColumnInfo();
				info.Index = index;
				// Columns with no null bit on either side skip the per-row null checks below.
				info.HasChange = (leftColumn.index >= 0 || rightColumn.index >= 0);
				info.LeftPosition = leftColumn.index;
				info.RightPosition = rightColumn.index;
				info.Comparer = this.comparers[index];
				// Finalize calls are made only for a side whose column is not variable; a column
				// joins finalizeList when at least one side qualifies.
				info.LeftEnabled = !leftColumn.isVariable;
				info.RightEnabled = !rightColumn.isVariable;
				if (index < this.keyCount)
				{
					info.SourceIndex = -1;
					info.IsTrailing = false;
					info.Descending = (this.sortOrders[index] == SortOrder.Descending);
					keyColumns[index] = info;
				}
				else
				{
					int valueIndex = index - this.keyCount;
					// Example: 2 keys, 3 values and 1 extra give totalCount 6; columns 2 to 4
					// become value slots 0 to 2, and column 5 is trailing.
					info.IsTrailing = (index >= this.totalCount - this.extraCount);
					info.SourceIndex = (info.IsTrailing ? -1 : valueIndex);
					if (!info.IsTrailing)
					{
						valueColumns[valueIndex] = info;
					}
				}
				if (info.LeftEnabled || info.RightEnabled)
				{
					finalizeList.Add(info);
				}
				// Only fixed-size comparers can report incompatible values, so only their columns
				// are checked for compatibility and own a bit in the incompatibility bitmap.
				if (info.Comparer.IsFixedSize())
				{
					info.IsKeyColumn = true;
					info.KeyIndex = (info.IsTrailing ? -1 : index);
					compatibilityList.Add(info);
				}
				else
				{
					info.KeyIndex = -1;
				}
				// The same counter object is held by the plan and published in statistics.columns,
				// so per-row updates show up there.
				info.Stats = this.statistics.columns[index] = new SizeCounters();
				allColumns[index] = info;
			}
			// Empty lists become null, so each per-row loop is skipped with a single null test.
			ColumnInfo[] finalizeColumns = null;
			if (finalizeList.Count > 0)
			{
				finalizeColumns = finalizeList.ToArray();
			}
			ColumnInfo[] compatibilityColumns = null;
			if (compatibilityList.Count > 0)
			{
				compatibilityColumns = compatibilityList.ToArray();
			}
			// The change bitmap sits at diffLayout.dataEnd inside mergedRecord, and the
			// incompatibility bitmap at flaggedLayout.dataEnd inside leftRecord; that is why those
			// buffers get the larger sizes. Identical rows are written with mergedSize and
			// source-only rows with leftSize, which leaves those bits out.
			RecordCopyPlan copyPlan = new RecordCopyPlan(leftSerializer, rightSerializer, this.keyCount);
			RecordLayout mergedLayout = copyPlan.GetLayout();
			RecordLayout diffLayout = mergedLayout.WithPrefix(this.valueCount + this.extraCount);
			RecordLayout flaggedLayout = leftLayout.WithPrefix(this.totalCount);
			int leftSize = leftLayout.totalSize;
			int flaggedSize = flaggedLayout.totalSize;
			int mergedSize = mergedLayout.totalSize;
			int diffSize = diffLayout.totalSize;
			byte[] leftRecord = new byte[flaggedSize];
			byte[] rightRecord = new byte[rightLayout.totalSize];
			byte[] mergedRecord = new byte[diffSize];
			// Object values of both rows, filled by TryReadRecord alongside the bytes and read by
			// comparers through their bound object index.
			object[] leftValues = new object[leftSerializer.recordSize];
			object[] rightValues = new object[rightSerializer.recordSize];
			if (this.cancelled)
			{
				return;
			}
			Stream identicalStream = null;
			Stream differentStream = null;
			Stream sourceOnlyStream = null;
			Stream targetOnlyStream = null;
			Stream incompatibleStream = null;
			PackedIndexWriter indexWriter = null;
			try
			{
				// The buffers stay pinned for the whole loop because comparers keep raw pointers
				// into them from Bind; the arrays must not be replaced while merging.
				fixed (byte* leftPtr = leftRecord, rightPtr = rightRecord, mergedPtr = mergedRecord)
				{
					this.context.CurrentColumn = -1;
					this.context.LeftRecord = leftPtr;
					this.context.RightRecord = rightPtr;
					this.context.LeftValues = leftValues;
					this.context.RightValues = rightValues;
					this.context.LeftSource = this.leftProducer;
					this.context.RightSource = this.rightProducer;
					this.context.DataCache = this.dataCache;
					int leftObjectIndex = 0;
					int rightObjectIndex = 0;
					// Binds each comparer to its column's offset in both record buffers and to its
					// first slot in the object arrays, or to -1 when that side's column has no
					// object values. Example: left widths 0, 2, 1 give object indexes -1, 0 and 2.
					for (int columnIndex = 0; columnIndex < this.comparers.Length; columnIndex++)
					{
						ValueComparer comparer = this.comparers[columnIndex];
						ValueSerializer leftColumn = leftSerializer.columns[columnIndex];
						ValueSerializer rightColumn = rightSerializer.columns[columnIndex];
						this.context.CurrentColumn = columnIndex;
						comparer.Bind(this.context, leftPtr + leftLayout.columns[leftColumn.columnIndex].offset, rightPtr + rightLayout.columns[rightColumn.columnIndex].offset, (leftColumn.GetWidth() > 0) ? leftObjectIndex : -1, (rightColumn.GetWidth() > 0) ? rightObjectIndex : -1);
						leftObjectIndex += leftColumn.GetWidth();
						rightObjectIndex += rightColumn.GetWidth();
					}
					// Null bitmaps start at byte 0 of each record, with one bit per nullable
					// column.
					BitMap leftNulls = new BitMap(leftPtr, leftLayout.nullableCount);
					BitMap rightNulls = new BitMap(rightPtr, rightLayout.nullableCount);
					BitMap changedColumns = new BitMap(mergedPtr + diffLayout.dataEnd, this.valueCount + this.extraCount);
					BitMap incompatibleColumns = new BitMap(leftPtr + flaggedLayout.dataEnd, this.totalCount);
					// A flag stays set while its side needs its next row; a row stays buffered
					// until an outcome consumes it.
					bool needLeft = true;
					bool needRight = true;
					while (!this.cancelled)
					{
						// When TryReadRecord returns false the flag stays set, so once one side is
						// exhausted every remaining row of the other side is one-sided.
						if (needLeft && this.leftProducer.TryReadRecord(leftPtr, leftValues))
						{
							needLeft = false;
						}
						if (needRight && this.rightProducer.TryReadRecord(rightPtr, rightValues))
						{
							needRight = false;
						}
						if ((needLeft && needRight) || this.cancelled)
						{
							break;
						}
						MatchKind match;
						if (needLeft)
						{
							match = MatchKind.TargetOnly;
						}
						else if (needRight)
						{
							match = MatchKind.SourceOnly;
						}
						else
						{
							match = MatchKind.Equal;
							// Keys are compared in order, and the first unequal key decides; a
							// pair that passes every key is Equal.
							for (int keyIndex = 0; keyIndex < keyColumns.Length; keyIndex++)
							{
								ColumnInfo key = keyColumns[keyIndex];
								this.context.CurrentColumn = key.Index;
								if (key.HasChange)
								{
									// Null sorts before any value in ascending order: a lone left
									// null gives SourceOnly, a lone right null gives TargetOnly,
									// and Descending swaps them. Two nulls count as equal for this
									// key.
									bool leftNull = key.LeftPosition >= 0 && leftNulls.TestBit(key.LeftPosition);
									bool rightNull = key.RightPosition >= 0 && rightNulls.TestBit(key.RightPosition);
									if (leftNull && rightNull)
									{
										continue;
									}
									if (!leftNull && rightNull)
									{
										match = (key.Descending ? MatchKind.SourceOnly : MatchKind.TargetOnly);
										break;
									}
									if (leftNull && !rightNull)
									{
										match = (key.Descending ? MatchKind.TargetOnly : MatchKind.SourceOnly);
										break;
									}
								}
								// Zero means equal. IgnoreCase advances the left row alone and
								// IgnoreWhitespace the right row alone, with Descending swapping
								// them. A result containing Strict makes the pair incompatible,
								// and any other value throws.
								CompareFlags compareResult = key.Comparer.CompareValues();
								if (compareResult == 0)
								{
									continue;
								}
								if ((compareResult & CompareFlags.Strict) != 0)
								{
									if (!key.IsKeyColumn)
									{
										throw new InvalidOperationException(string.Format("The value comparer of type '{0}' returned 'incompatible' result, but says that all values are compatible.", key.Comparer.GetType().FullName));
									}
									incompatibleColumns.ClearAll();
									incompatibleColumns.SetBit(key.KeyIndex);
									match = MatchKind.Incompatible;
									break;
								}
								if (compareResult == CompareFlags.IgnoreWhitespace)
								{
									match = (key.Descending ? MatchKind.SourceOnly : MatchKind.TargetOnly);
									break;
								}
								if (compareResult == CompareFlags.IgnoreCase)
								{
									match = (key.Descending ? MatchKind.TargetOnly : MatchKind.SourceOnly);
									break;
								}
								throw new InvalidOperationException(string.Format("The value comparer of type '{0}' returned invalid result of '{1}' while comparing key columns.", key.Comparer.GetType().FullName, compareResult));
							}
						}
						if (match == MatchKind.Equal)
						{
							bool changed = false;
							// Change bits are kept per row and indexed by value slot; changed
							// records whether any bit was set.
							changedColumns.ClearAll();
							for (int valueIndex = 0; valueIndex < valueColumns.Length; valueIndex++)
							{
								ColumnInfo value = valueColumns[valueIndex];
								this.context.CurrentColumn = value.Index;
								if (value.HasChange)
								{
									bool leftNull = value.LeftPosition >= 0 && leftNulls.TestBit(value.LeftPosition);
									bool rightNull = value.RightPosition >= 0 && rightNulls.TestBit(value.RightPosition);
									if (leftNull && rightNull)
									{
										continue;
									}
									// A null on one side only counts as a change without calling
									// the comparer. The non-null side is finalized here, writing
									// when the Nullable output flag is set or when Cached is set
									// and fixed-size columns exist.
									if (leftNull)
									{
										if (value.RightEnabled)
										{
											bool writeTarget = (this.outputFlags & RecordFlags.Nullable) != 0 || (compatibilityColumns != null && (this.outputFlags & RecordFlags.Cached) != 0);
											value.Comparer.FinalizeTarget(writeTarget);
										}
										changed = true;
										changedColumns.SetBit(value.SourceIndex);
										continue;
									}
									if (rightNull)
									{
										if (value.LeftEnabled)
										{
											bool writeSource = (this.outputFlags & RecordFlags.Nullable) != 0 || (compatibilityColumns != null && (this.outputFlags & RecordFlags.Cached) != 0);
											value.Comparer.FinalizeSource(writeSource);
										}
										changed = true;
										changedColumns.SetBit(value.SourceIndex);
										continue;
									}
								}
								// Any non-zero result without Strict marks the column changed, and
								// the loop goes on to collect every changed column.
								CompareFlags valueResult = value.Comparer.CompareValues();
								if (valueResult != 0)
								{
									// A Strict result ends the value loop with match Incompatible.
									// The row then skips the Equal, SourceOnly and TargetOnly
									// branches and is handled as incompatible below, which
									// advances only the left side.
									if ((valueResult & CompareFlags.Strict) != 0)
									{
										if (!value.IsKeyColumn)
										{
											throw new InvalidOperationException(string.Format("The value comparer of type '{0}' returned 'incompatible' result, but says that all values are compatible.", value.Comparer.GetType().FullName));
										}
										incompatibleColumns.ClearAll();
										incompatibleColumns.SetBit(value.KeyIndex);
										match = MatchKind.Incompatible;
										break;
									}
									changed = true;
									changedColumns.SetBit(value.SourceIndex);
								}
							}
							if (match == MatchKind.Equal)
							{
								if (changed)
								{
									// The Nullable output flag selects writing differing rows.
									bool writeDifferent = (this.outputFlags & RecordFlags.Nullable) != 0;
									if (finalizeColumns != null)
									{
										for (int finalizeIndex = 0; finalizeIndex < finalizeColumns.Length; finalizeIndex++)
										{
											ColumnInfo column = finalizeColumns[finalizeIndex];
											this.context.CurrentColumn = column.Index;
											// Non-null sides are finalized; the source side writes
											// only for non-key columns, the target side for every
											// column.
											if (column.LeftEnabled && (column.LeftPosition < 0 || !leftNulls.TestBit(column.LeftPosition)))
											{
												column.Comparer.FinalizeSource(writeDifferent && column.Index >= this.keyCount);
											}
											if (column.RightEnabled && (column.RightPosition < 0 || !rightNulls.TestBit(column.RightPosition)))
											{
												column.Comparer.FinalizeTarget(writeDifferent);
											}
										}
									}
									if (writeDifferent)
									{
										if (differentStream == null)
										{
											differentStream = this.dataCache.CreateStream(CacheStreamKind.Metadata);
										}
										copyPlan.Copy(leftPtr, rightPtr, mergedPtr);
										differentStream.Write(mergedRecord, 0, diffSize);
										if ((this.outputFlags & RecordFlags.WriteIndex) != 0)
										{
											// Created on the first written row of any outcome, on
											// a Temporary cache stream shared by all outcomes, and
											// given the stream kind of each written row.
											if (indexWriter == null)
											{
												indexWriter = new PackedIndexWriter(this.dataCache.CreateStream(CacheStreamKind.Temporary));
											}
											indexWriter.WriteRecord(CacheStreamKind.Metadata);
										}
									}
									// ReadBytes counts rows where the column is null on the left,
									// and Rows counts rows where it changed. The change bit is the
									// column index minus keyCount, so with keyCount 2 column 4
									// reads bit 2 and key columns are skipped.
									if ((this.statisticsFlags & RecordFlags.Nullable) != 0)
									{
										this.statistics.differentRowCount += 1L;
										for (int statIndex = 0; statIndex < allColumns.Length; statIndex++)
										{
											int leftPosition = allColumns[statIndex].LeftPosition;
											if (leftPosition >= 0 && leftNulls.TestBit(leftPosition))
											{
												allColumns[statIndex].Stats.ReadBytes += 1L;
											}
											int changedIndex = statIndex - this.keyCount;
											if (changedIndex >= 0 && changedColumns.TestBit(changedIndex))
											{
												allColumns[statIndex].Stats.Rows += 1L;
											}
										}
									}
								}
								else
								{
									// The Key output flag selects writing identical rows, and the
									// Key statistics flag counts them.
									bool writeIdentical = (this.outputFlags & RecordFlags.Key) != 0;
									if (finalizeColumns != null)
									{
										for (int finalizeIndex = 0; finalizeIndex < finalizeColumns.Length; finalizeIndex++)
										{
											ColumnInfo column = finalizeColumns[finalizeIndex];
											this.context.CurrentColumn = column.Index;
											if (column.LeftEnabled && (column.LeftPosition < 0 || !leftNulls.TestBit(column.LeftPosition)))
											{
												column.Comparer.FinalizeSource(writeIdentical && column.Index >= this.keyCount);
											}
											if (column.RightEnabled && (column.RightPosition < 0 || !rightNulls.TestBit(column.RightPosition)))
											{
												column.Comparer.FinalizeTarget(writeIdentical);
											}
										}
									}
									if (writeIdentical)
									{
										if (identicalStream == null)
										{
											identicalStream = this.dataCache.CreateStream(CacheStreamKind.Data);
										}
										copyPlan.Copy(leftPtr, rightPtr, mergedPtr);
										identicalStream.Write(mergedRecord, 0, mergedSize);
										if ((this.outputFlags & RecordFlags.WriteIndex) != 0)
										{
											if (indexWriter == null)
											{
												indexWriter = new PackedIndexWriter(this.dataCache.CreateStream(CacheStreamKind.Temporary));
											}
											indexWriter.WriteRecord(CacheStreamKind.Data);
										}
									}
									if ((this.statisticsFlags & RecordFlags.Key) != 0)
									{
										this.statistics.identicalRowCount += 1L;
									}
								}
								// Both rows are consumed, so both sides read their next row.
								needLeft = true;
								needRight = true;
								continue;
							}
						}
						if (match == MatchKind.SourceOnly)
						{
							// The Indexed output and statistics flags select source-only rows.
							bool writeSourceOnly = (this.outputFlags & RecordFlags.Indexed) != 0;
							bool incompatible = false;
							// Before a left row counts as source-only, every fixed-size column
							// with a non-null left value is checked. Any failure sets that
							// column's bit, and the row falls through to incompatible handling.
							if (compatibilityColumns != null)
							{
								incompatibleColumns.ClearAll();
								for (int checkIndex = 0; checkIndex < compatibilityColumns.Length; checkIndex++)
								{
									ColumnInfo column = compatibilityColumns[checkIndex];
									this.context.CurrentColumn = column.Index;
									if (column.HasChange)
									{
										bool leftNull = column.LeftPosition >= 0 && leftNulls.TestBit(column.LeftPosition);
										if (!leftNull && !column.Comparer.CheckCompatibility())
										{
											incompatible = true;
											incompatibleColumns.SetBit(column.KeyIndex);
										}
									}
								}
							}
							if (!incompatible)
							{
								if (finalizeColumns != null)
								{
									for (int finalizeIndex = 0; finalizeIndex < finalizeColumns.Length; finalizeIndex++)
									{
										ColumnInfo column = finalizeColumns[finalizeIndex];
										this.context.CurrentColumn = column.Index;
										if (column.LeftEnabled && (column.LeftPosition < 0 || !leftNulls.TestBit(column.LeftPosition)))
										{
											column.Comparer.FinalizeSource(writeSourceOnly);
										}
									}
								}
								if (writeSourceOnly)
								{
									if (sourceOnlyStream == null)
									{
										sourceOnlyStream = this.dataCache.CreateStream(CacheStreamKind.Hash);
									}
									// Only leftSize bytes are written, leaving out the
									// incompatibility bits after the data.
									sourceOnlyStream.Write(leftRecord, 0, leftSize);
									if ((this.outputFlags & RecordFlags.WriteIndex) != 0)
									{
										if (indexWriter == null)
										{
											indexWriter = new PackedIndexWriter(this.dataCache.CreateStream(CacheStreamKind.Temporary));
										}
										indexWriter.WriteRecord(CacheStreamKind.Hash);
									}
								}
								if ((this.statisticsFlags & RecordFlags.Indexed) != 0)
								{
									this.statistics.sourceOnlyRowCount += 1L;
									for (int statIndex = 0; statIndex < allColumns.Length; statIndex++)
									{
										int leftPosition = allColumns[statIndex].LeftPosition;
										if (leftPosition >= 0 && leftNulls.TestBit(leftPosition))
										{
											allColumns[statIndex].Stats.ReadBytes += 1L;
										}
									}
								}
								needLeft = true;
								continue;
							}
							match = MatchKind.Incompatible;
						}
						if (match == MatchKind.TargetOnly)
						{
							// The Compressed output and statistics flags select target-only rows;
							// the whole right record is written, and only the right side advances.
							bool writeTargetOnly = (this.outputFlags & RecordFlags.Compressed) != 0;
							if (finalizeColumns != null)
							{
								for (int finalizeIndex = 0; finalizeIndex < finalizeColumns.Length; finalizeIndex++)
								{
									ColumnInfo column = finalizeColumns[finalizeIndex];
									this.context.CurrentColumn = column.Index;
									if (column.RightEnabled && (column.RightPosition < 0 || !rightNulls.TestBit(column.RightPosition)))
									{
										column.Comparer.FinalizeTarget(writeTargetOnly);
									}
								}
							}
							if (writeTargetOnly)
							{
								if (targetOnlyStream == null)
								{
									targetOnlyStream = this.dataCache.CreateStream(CacheStreamKind.Left);
								}
								targetOnlyStream.Write(rightRecord, 0, rightRecord.Length);
								if ((this.outputFlags & RecordFlags.WriteIndex) != 0)
								{
									if (indexWriter == null)
									{
										indexWriter = new PackedIndexWriter(this.dataCache.CreateStream(CacheStreamKind.Temporary));
									}
									indexWriter.WriteRecord(CacheStreamKind.Left);
								}
							}
							if ((this.statisticsFlags & RecordFlags.Compressed) != 0)
							{
								this.statistics.targetOnlyRowCount += 1L;
							}
							needRight = true;
							continue;
						}
						// Reached from a Strict key or value result or from a failed source-only
						// check; the Cached output and statistics flags select incompatible rows.
						bool writeIncompatible = (this.outputFlags & RecordFlags.Cached) != 0;
						if (finalizeColumns != null)
						{
							for (int finalizeIndex = 0; finalizeIndex < finalizeColumns.Length; finalizeIndex++)
							{
								ColumnInfo column = finalizeColumns[finalizeIndex];
								this.context.CurrentColumn = column.Index;
								if (column.LeftEnabled && (column.LeftPosition < 0 || !leftNulls.TestBit(column.LeftPosition)))
								{
									column.Comparer.FinalizeSource(writeIncompatible);
								}
							}
						}
						// compatibilityColumns is non-null here, because an incompatible outcome
						// needs a column with IsKeyColumn set. This loop adds the bit of every
						// failing column to those already set.
						for (int checkIndex = 0; checkIndex < compatibilityColumns.Length; checkIndex++)
						{
							ColumnInfo column = compatibilityColumns[checkIndex];
							this.context.CurrentColumn = column.Index;
							if (column.HasChange)
							{
								bool leftNull = column.LeftPosition >= 0 && leftNulls.TestBit(column.LeftPosition);
								if (!leftNull && !column.Comparer.CheckCompatibility())
								{
									incompatibleColumns.SetBit(column.KeyIndex);
								}
							}
						}
						if (writeIncompatible)
						{
							if (incompatibleStream == null)
							{
								incompatibleStream = this.dataCache.CreateStream(CacheStreamKind.Right);
							}
							// flaggedSize covers the left row plus its incompatibility bitmap.
							incompatibleStream.Write(leftRecord, 0, flaggedSize);
							if ((this.outputFlags & RecordFlags.WriteIndex) != 0)
							{
								if (indexWriter == null)
								{
									indexWriter = new PackedIndexWriter(this.dataCache.CreateStream(CacheStreamKind.Temporary));
								}
								indexWriter.WriteRecord(CacheStreamKind.Right);
							}
						}
						if ((this.statisticsFlags & RecordFlags.Cached) != 0)
						{
							this.statistics.incompatibleRowCount += 1L;
						}
						// Only the left row is consumed, so the same right row is compared with
						// the next left row.
						needLeft = true;
					}
				}
			}
			finally
			{
				// Runs on normal end, cancellation or exception: copies the progress counters into
				// the statistics, then closes the index writer and every stream that was opened.
				this.statistics.sourceBytes = this.progress.UpdateCount;
				this.statistics.targetBytes = this.progress.UnchangedCount;
				this.statistics.sourceRecords = this.progress.InsertCount;
				this.statistics.targetRecords = this.progress.DeleteCount;
				if (indexWriter != null)
				{
					indexWriter.Dispose();
				}
				if (identicalStream != null)
				{
					identicalStream.Close();
				}
				if (differentStream != null)
				{
					differentStream.Close();
				}
				if (sourceOnlyStream != null)
				{
					sourceOnlyStream.Close();
				}
				if (targetOnlyStream != null)
				{
					targetOnlyStream.Close();
				}
				if (incompatibleStream != null)
				{
					incompatibleStream.Close();
				}
				// Closes the Keys stream that comparers may have opened through DataStream.
				this.context.Dispose();
			}
		}
	}
}
