/*
 * Progress counters that the comparison engine writes through internal fields and callers read
 * through public properties. Progress is rows processed over total rows on both sides, clamped to
 * 0..1. ProcessedRows, TotalRows and AddedRows sum the left and right counters.
 */
using System;
using Devart.Parallel;

namespace Devart.DataCompare
{
	public sealed class ProgressInfo
	{
		internal TaskState CurrentState;

		internal long LeftProcessed;

		internal long RightProcessed;

		internal long LeftAdded;

		internal long RightAdded;

		internal long LeftTotal;

		internal long RightTotal;

		internal long SpareCountA;

		internal long SpareCountB;

		internal long InsertCount;

		internal long DeleteCount;

		internal long UpdateCount;

		internal long UnchangedCount;

		private float lastProgress;

		internal ProgressInfo()
		{
		}

		public TaskState State
		{
			get
			{
				return this.CurrentState;
			}
		}

		public float Progress
		{
			get
			{
				long total = this.LeftTotal + this.RightTotal;
				float value = (total == 0L) ? 0f : ((float)(this.LeftProcessed + this.RightProcessed) / (float)total);
				if (value < 0f)
				{
					value = 0f;
				}
				else if (value > 1f)
				{
					value = 1f;
				}
				// Progress never goes down between reads. Example: 30 of 100 gives 0.3; if the
				// total then grows to 200, the new 0.15 is below 0.3, so 0.3 is returned.
				if (value < this.lastProgress)
				{
					return this.lastProgress;
				}
				this.lastProgress = value;
				return value;
			}
		}

		public long ProcessedRows
		{
			get
			{
				return this.LeftProcessed + this.RightProcessed;
			}
		}

		public long TotalRows
		{
			get
			{
				return this.LeftTotal + this.RightTotal;
			}
		}

		public long AddedRows
		{
			get
			{
				return this.LeftAdded + this.RightAdded;
			}
		}

		public long Inserts
		{
			get
			{
				return this.InsertCount;
			}
		}

		public long Deletes
		{
			get
			{
				return this.DeleteCount;
			}
		}

		public long Updates
		{
			get
			{
				return this.UpdateCount;
			}
		}

		public long Unchanged
		{
			get
			{
				return this.UnchangedCount;
			}
		}
	}
}
