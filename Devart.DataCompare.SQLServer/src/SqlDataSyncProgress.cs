using System.Collections.Generic;

namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Represents a progress description of synchronization process.
	/// </summary>
	public sealed class SqlDataSyncProgress
	{
		/// <summary>
		/// Gets a current stage of synchronization process.
		/// </summary>
		/// <value>
		/// One of the <see cref="SqlDataSyncStage"/> values.
		/// </value>
		public SqlDataSyncStage Stage { get; internal set; }

		/// <summary>
		/// Gets a list of steps being modified.
		/// </summary>
		/// <value>
		/// <see cref="SqlDataSyncStep"/> objects array.
		/// </value>
		public IList<SqlDataSyncStep> Plan { get; internal set; }

		/// <summary>
		/// Gets a current step being modified.
		/// </summary>
		public SqlDataSyncStep Step { get; internal set; }

		/// <summary>
		/// Gets a work progress of the current step.
		/// </summary>
		/// <remarks>
		/// This is not a relative value. Usually the current step work progress equals to
		/// the <see cref="SqlDataSyncStep.Weight"/> at the end of the step processing.
		/// </remarks>
		public long StepProgress { get; internal set; }

		/// <summary>
		/// Gets a <see cref="SqlDataSyncStep"/> weight.
		/// </summary>
		public long StepWeight { get; internal set; }

		/// <summary>
		/// Gets a work progress.
		/// </summary>
		/// <value>
		/// Value in a range from 0 to 1 inclusive.
		/// </value>
		public float TotalProgress { get; internal set; }
	}
}
