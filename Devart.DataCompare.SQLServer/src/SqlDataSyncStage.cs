namespace Devart.DataCompare.SQLServer
{
	/// <summary>
	/// Identifies the stage of the SqlDataSyncSession execution.
	/// </summary>
	public enum SqlDataSyncStage
	{
		/// <summary>
		/// Creating database structure and check summary. Session is started.
		/// </summary>
		Start = 0,
		/// <summary>
		/// Check the destination structure and create a script of the destination database structure. An error (or the ValidChanged event) with information about incompatibilities between
		/// 
		/// the structure is occurred.
		/// </summary>
		Prepare = 1,
		/// <summary>
		/// Build a synchronization plan.
		/// </summary>
		BuildPlan = 2,
		/// <summary>
		/// Generate the synchronization script.
		/// </summary>
		GenerateScipt = 3,
		/// <summary>
		/// Executing the synchronization plan.
		/// </summary>
		ModifyDatabase = 4,
		/// <summary>
		/// The synchronization script is saving.
		/// </summary>
		SaveScriptCopy = 5,
		/// <summary>
		/// Session is canceled.
		/// </summary>
		Cancel = 6,
		/// <summary>
		/// Session is complete.
		/// </summary>
		Complete = 7
	}
}
