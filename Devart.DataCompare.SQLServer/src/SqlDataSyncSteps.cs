/*
 * Keeps an ordered list of data-sync steps behind a read-only view and lets callers splice custom
 * T-SQL steps in at a chosen position. Each step carries internal priority and weight values.
 * Helper types group a table's delete, update, re-insert and insert steps with its compare result,
 * and record dependency links between wrapped objects along with flags and counters.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Devart.DataCompare.SQLServer
{
	public sealed class SqlDataSyncPlan
	{
		private List<SqlDataSyncStep> steps;
		private ReadOnlyCollection<SqlDataSyncStep> readOnlySteps;
		
		internal SqlDataSyncPlan(List<SqlDataSyncStep> steps)
		{
			this.steps = steps;
			// The read-only view wraps the same list, so steps added by InsertCode show through
			// Steps without rebuilding the view.
			this.readOnlySteps = new ReadOnlyCollection<SqlDataSyncStep>(steps);
		}
		
		public IList<SqlDataSyncStep> Steps
		{
			get
			{
				return this.readOnlySteps;
			}
		}

		public void InsertCode(int stepInsertIndex, string tsqlCode)
		{
			// Count itself is allowed and appends; with 3 steps, indexes 0 through 3 are valid.
			if (stepInsertIndex < 0 || stepInsertIndex > this.steps.Count)
			{
				throw new ArgumentException("The insert index must fall within range 0 through steps_count.", "stepInsertIndex");
			}
			// An empty string is rejected too, though it is still reported as
			// ArgumentNullException.
			if (string.IsNullOrEmpty(tsqlCode))
			{
				throw new ArgumentNullException("tsqlCode");
			}
			SqlDataSyncStep_CustomCode sqlDataSyncStep_CustomCode = new SqlDataSyncStep_CustomCode();
			sqlDataSyncStep_CustomCode.Code = tsqlCode;
			this.steps.Insert(stepInsertIndex, sqlDataSyncStep_CustomCode);
		}
	}
	
	public abstract class SqlDataSyncStep
	{
		internal int Priority;
		internal long Weight;
		
		public abstract SqlDataSyncStepType Type { get; }
		protected SqlDataSyncStep()
		{
		}
	}
	
	internal sealed class FakeStep : SqlDataSyncStep
	{
		public override SqlDataSyncStepType Type
		{
			get
			{
				// This step has no type, so reading Type throws NotSupportedException.
				throw new NotSupportedException();
			}
		}
	}

	internal sealed class TableSteps
	{
		public TableCompareResult Result;
		public TableSyncInfo Info;
		public SqlDataSyncStep DeleteStep;
		public SqlDataSyncStep UpdateStep;
		public SqlDataSyncStep ReInsertStep;
		public SqlDataSyncStep InsertStep;
		public SqlDataSyncStep FirstDataStep;
		public SqlDataSyncStep LastDataStep;
		public List<SqlDataSyncStep> Steps = new List<SqlDataSyncStep>();
	}

	internal sealed class Dependency<T> where T : class
	{
		public T Object;
		public T DependsOn;
		public object Tag;
		public bool Ignore;
		/// <summary>
		/// With this constructor Tag stays null and Ignore stays false.
		/// </summary>
		public Dependency(T @object, T dependsOn)
		{
			this.Object = @object;
			this.DependsOn = dependsOn;
		}
		public Dependency(T @object, T dependsOn, object tag)
		{
			this.Object = @object;
			this.DependsOn = dependsOn;
			this.Tag = tag;
		}
	}

	internal sealed class ObjectWrapper<T> where T : class
	{
		public T Object;
		public List<Dependency<ObjectWrapper<T>>> DependsOn;
		public bool Processed;
		public int Counter;
		public int UsedByCount;
		public int Index;
	}
}
